using System;
using System.Collections.ObjectModel;
using System.Linq;
using Common.Core.Tools;

namespace Common.Core.ViewModel
{
	public class ChooseUsersViewModel : BaseViewModel
	{
		private ObservableCollection<object> _selectedObjects = new ObservableCollection<object>();
		private string _placeholder;

		public ObservableCollectionFast<UserSelectableViewModel> AllUsers { get; } = new ObservableCollectionFast<UserSelectableViewModel>();

		public ObservableCollectionFast<UserSelectableViewModel> FilteredUsers { get; } = new ObservableCollectionFast<UserSelectableViewModel>();

		/// <summary>
		/// The picked rows, bound to the auto-complete's tokens; null when none is picked.
		/// </summary>
		public ObservableCollection<object> SelectedObjects
		{
			get { return _selectedObjects; }
			set { SetPropertyChanged(ref _selectedObjects, value); }
		}

		public string Placeholder
		{
			get { return _placeholder; }
			set { SetPropertyChanged(ref _placeholder, value); }
		}

		/// <summary>
		/// Shows the users whose name holds the text, in any case; empty text shows all.
		/// </summary>
		public void FilterUsers(string text)
		{
			FilteredUsers.Reset(string.IsNullOrEmpty(text)
				? AllUsers
				: AllUsers.Where(u => (u.Name ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
		}
	}
}
