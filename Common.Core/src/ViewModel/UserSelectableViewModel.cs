using System.Linq;
using Common.Core.Model;
using Common.Core.Tools;

namespace Common.Core.ViewModel
{
	/// <summary>
	/// A row of ChooseUsersPage: the user with a tick and an avatar colour.
	/// </summary>
	public class UserSelectableViewModel : BaseViewModel
	{
		private readonly User _user;
		private bool _isSelected;

		public UserSelectableViewModel(User user)
		{
			_user = user;
			Color = ColorService.ChooseAvatarColor();
		}

		public string Id => _user.Id;

		public string Name => _user.Name;

		/// <summary>
		/// AvatarCircle shows the initials for "profile.png".
		/// </summary>
		public string PhotoUrl => string.IsNullOrEmpty(_user.PhotoUrl) ? "profile.png" : _user.PhotoUrl;

		public string Color { get; }

		/// <summary>
		/// The first word and the initials of the next ones: "Smith John Paul" gives "Smith J. P.".
		/// </summary>
		public string ShortName
		{
			get
			{
				var words = Text.RemoveExtraSpaces(Name ?? string.Empty).Trim().Split(' ');
				return string.Join(" ", words.Take(1).Concat(words.Skip(1).Select(w => w.Substring(0, 1) + ".")));
			}
		}

		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				if (SetPropertyChanged(ref _isSelected, value))
					SetPropertyChanged(nameof(CheckImage));
			}
		}

		public string CheckImage => IsSelected ? "check.png" : null;

		public User ToUser()
		{
			return _user;
		}
	}
}
