// Stands in for Plugin.FilePicker: the picker is replaced by the path of a file on this machine that
// the user types in a prompt on the top page.
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;
using Plugins;

namespace Plugin.FilePicker.Abstractions
{
	public class FileData
	{
		public string FileName { get; set; }
		public byte[] DataArray { get; set; }
	}

	public interface IFilePicker
	{
		Task<FileData> PickFile();
	}
}

namespace Plugin.FilePicker
{
	public static class CrossFilePicker
	{
		public static IFilePicker Current { get; } = new FilePickerImplementation();
	}

	internal class FilePickerImplementation : IFilePicker
	{
		/// <summary>Null when the user cancels or names no existing file.</summary>
		public async Task<FileData> PickFile()
		{
			var path = await Shared.AskForFile("Pick a file");
			return path == null ? null : new FileData { FileName = Path.GetFileName(path), DataArray = File.ReadAllBytes(path) };
		}
	}
}
