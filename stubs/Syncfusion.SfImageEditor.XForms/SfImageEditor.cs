// Stands in for Syncfusion's SfImageEditor: shows the image file's name and size, and its Save button
// raises ImageSaving with the file's bytes.
using System;
using System.IO;
using System.Resources;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
	public static class ImageEditorResourceManager
	{
		/// <summary>Where the editor takes its texts ("Save") from.</summary>
		public static ResourceManager Manager { get; set; }
	}

	public class ImageSavingEventArgs : EventArgs
	{
		public ImageSavingEventArgs(Stream stream) => Stream = stream;
		public Stream Stream { get; }
	}

	/// <summary>
	/// This stub shows only the file's name and byte size, with no image and no editing tools,
	/// unlike Syncfusion's SfImageEditor, which displays the image for editing.
	/// </summary>
	public class SfImageEditor : ContentView
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor),
			propertyChanged: (b, o, n) => ((SfImageEditor)b).show());

		private readonly Label _name = new Label();
		private readonly Label _size = new Label();
		private readonly Button _save = new Button();

		public event EventHandler<ImageSavingEventArgs> ImageSaving;

		public SfImageEditor()
		{
			_save.Clicked += (s, e) =>
			{
				if (path() != null)
					ImageSaving?.Invoke(this, new ImageSavingEventArgs(new MemoryStream(File.ReadAllBytes(path()))));
			};
			Content = new StackLayout { Children = { _name, _size, _save } };
		}

		public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

		private string path() => Source is FileImageSource file && File.Exists(file.File) ? file.File : null;

		private void show()
		{
			_save.Text = ImageEditorResourceManager.Manager?.GetString("Save") ?? "Save";
			_name.Text = Path.GetFileName((Source as FileImageSource)?.File ?? string.Empty);
			_size.Text = path() == null ? string.Empty : new FileInfo(path()).Length + " bytes";
		}
	}
}
