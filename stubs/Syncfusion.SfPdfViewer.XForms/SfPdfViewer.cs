// Stands in for Syncfusion's SfPdfViewer: shows the loaded document's name (when it comes from a file)
// and size, and its Save button raises DocumentSaveInitiated with the document's bytes.
using System;
using System.IO;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
	public class DocumentSaveInitiatedEventArgs : EventArgs
	{
		public DocumentSaveInitiatedEventArgs(Stream saveStream) => SaveStream = saveStream;
		public Stream SaveStream { get; }
	}

	public class SfPdfViewer : ContentView
	{
		private readonly Label _name = new Label();
		private readonly Label _size = new Label();
		private byte[] _document;

		public event EventHandler<DocumentSaveInitiatedEventArgs> DocumentSaveInitiated;

		public SfPdfViewer()
		{
			var save = new Button { Text = "Save" };
			save.Clicked += (s, e) =>
			{
				if (_document != null)
					DocumentSaveInitiated?.Invoke(this, new DocumentSaveInitiatedEventArgs(new MemoryStream(_document)));
			};
			Content = new StackLayout { Children = { _name, _size, save } };
		}

		public void LoadDocument(Stream stream)
		{
			using (var memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				_document = memory.ToArray();
			}
			_name.Text = stream is FileStream file ? Path.GetFileName(file.Name) : "PDF document";
			_size.Text = _document.Length + " bytes";
		}
	}
}
