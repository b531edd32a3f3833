using Xamarin.Forms;

namespace Common.Core.ViewModel
{
	public class ImageViewerViewModel : BaseViewModel
	{
		private ImageSource _image;

		/// <summary>
		/// The file name the edited copy is saved under in the temp folder.
		/// </summary>
		public string TempName { get; set; }

		public ImageSource Image
		{
			get { return _image; }
			set { SetPropertyChanged(ref _image, value); }
		}

		/// <summary>
		/// The shown file, then the saved copy.
		/// </summary>
		public string ImagePath { get; set; }
	}
}
