/*
 * Shows a PDF in a Syncfusion viewer on a modal page with a Done item that closes it. The
 * constructor only stores the path, title and save name. OnLoaded reads the file and hands it to
 * the viewer. A save writes the viewer's stream to the temp folder under TempName and discards the
 * returned path.
 */
using System.IO;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.Properties;
using Common.Core.ViewModel;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Common.Core.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PdfViewerPage
	{
		private string _docPath = string.Empty;

		public PdfViewerPage(string title, string tempName, string documentPath)
		{
			InitializeComponent();
			var done = new ToolbarItem {Text = Properties.Resources.Done};
			if (Device.RuntimePlatform == Device.iOS)
			{
				done.Priority = -1;
			}
			done.Clicked += onDoneClicked;
			ToolbarItems.Add(done);

			_docPath = documentPath;
			ViewModel.Title = title;
			ViewModel.TempName = string.IsNullOrEmpty(tempName) ? title : tempName;
		}

		/// <summary>
		/// Loading waits until the page reports it is loaded, so pdfViewerControl exists by then.
		/// </summary>
		protected override async void OnLoaded()
		{
			base.OnLoaded();
			// The whole file is read into memory before the viewer gets it.
			var stream = new MemoryStream(await FileHelper.GetFileData(_docPath));
			pdfViewerControl.LoadDocument(stream);
		}

		void onDoneClicked(object sender, System.EventArgs e)
		{
			Navigation.PopModalAsync();
		}

		private async void PdfViewerControl_OnDocumentSaveInitiated(object sender,
			DocumentSaveInitiatedEventArgs args)
		{
			await FileHelper.Create(ViewModel.TempName, args.SaveStream,
				await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath());
		}
	}

	public class PdfViewerPageXaml : BaseContentPage<PdfViewerViewModel> { }
}
