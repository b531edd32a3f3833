using System.IO;
using System.Threading.Tasks;
using Common.Core.Helpers;
using Common.CoreDroid;
using Xamarin.Forms;

[assembly: Dependency(typeof(FileSystemHelper))]
namespace Common.CoreDroid
{
	/// <summary>
	/// Folders inside the app's data folder (APP_DATA_DIR when set, else LocalApplicationData/ForumReg).
	/// </summary>
	public class FileSystemHelper : IFileSystemHelper
	{
		public string GetDocumentsFolderPath() => folder("Documents");

		public Task<string> GetTempFolderPath() => Task.FromResult(folder("temp"));

		private static string folder(string name)
		{
			var path = Path.Combine(Forms.DataFolder, name);
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
