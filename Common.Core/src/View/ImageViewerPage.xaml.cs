/*
 * Shows an image in a Syncfusion image editor on a modal page and writes edited images to the temp
 * folder. The constructor adds a Done toolbar item that closes the modal, fills the view model
 * with title, save name, image source and path, and points the editor's resources at the
 * Common.Core resource set. On save, ViewModel.ImagePath is replaced by the new file's path.
 */
using System.IO;
using System.Reflection;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.Properties;
using Common.Core.ViewModel;
using Syncfusion.SfImageEditor.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Common.Core.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImageViewerPage
	{
		public ImageViewerPage(string title, string tempName, string imagePath)
		{
			InitializeComponent();
			var done = new ToolbarItem { Text = Properties.Resources.Done };
			if (Device.RuntimePlatform == Device.iOS)
			{
				// A priority below the default of zero sorts Done ahead of other toolbar items.
				done.Priority = -1;
			}
			done.Clicked += onDoneClicked;
			ToolbarItems.Add(done);

			ViewModel.Title = title;
			// A null or empty tempName makes the title the save name, so "Scan" with "" saves as
			// "Scan".
			ViewModel.TempName = string.IsNullOrEmpty(tempName) ? title : tempName;
			DependencyService.Get<ILocalize>().SetLocale(Settings.Culture);
			ViewModel.Image = ImageSource.FromFile(imagePath);
			ImageEditorResourceManager.Manager = new System.Resources.ResourceManager("Common.Core.Properties.Resources",
				GetType().GetTypeInfo().Assembly);
			ViewModel.ImagePath = imagePath;
		}

		void onDoneClicked(object sender, System.EventArgs e)
		{
			Navigation.PopModalAsync();
		}

		private async void ImageViewerControl_OnImageSaving(object sender, ImageSavingEventArgs args)
		{
			// The temp folder is awaited first, then the editor's stream is written there under
			// TempName.
			ViewModel.ImagePath = await FileHelper.Create(ViewModel.TempName, args.Stream,
				await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath());
		}
	}

	public class ImageViewerPageXaml : BaseContentPage<ImageViewerViewModel> { }
}
