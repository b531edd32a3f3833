namespace Common.Core.ViewModel
{
	public class PdfViewerViewModel : BaseViewModel
	{
		/// <summary>
		/// The file name the edited copy is saved under in the temp folder.
		/// </summary>
		public string TempName { get; set; }
	}
}
