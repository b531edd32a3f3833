// Stands in for PCLStorage: files and folders of this machine's disk.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PCLStorage
{
	public enum CreationCollisionOption { ReplaceExisting }

	public enum FileAccess { Read, ReadAndWrite }

	public interface IFileSystem
	{
		Task<IFile> GetFileFromPathAsync(string path);
		Task<IFolder> GetFolderFromPathAsync(string path);
	}

	public interface IFile
	{
		string Name { get; }
		string Path { get; }
		Task<Stream> OpenAsync(FileAccess fileAccess);
	}

	public interface IFolder
	{
		string Name { get; }
		string Path { get; }
		Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
		Task<IList<IFile>> GetFilesAsync();
	}

	public static class FileSystem
	{
		public static IFileSystem Current { get; } = new DiskFileSystem();
	}

	public static class FileExtensions
	{
		/// <summary>
		/// Writes at once and creates the file if it is missing, where PCLStorage writes
		/// asynchronously through the stream of an existing file.
		/// </summary>
		public static Task WriteAllTextAsync(this IFile file, string contents)
		{
			File.WriteAllText(file.Path, contents);
			return Task.CompletedTask;
		}
	}

	/// <summary>
	/// GetFolderFromPathAsync returns a folder for any path here, where PCLStorage gives null for a
	/// folder that does not exist.
	/// </summary>
	internal class DiskFileSystem : IFileSystem
	{
		/// <summary>Null when no file is at the path.</summary>
		public Task<IFile> GetFileFromPathAsync(string path)
			=> Task.FromResult<IFile>(File.Exists(path) ? new DiskFile(path) : null);

		/// <summary>The folder is created when a file is first made in it.</summary>
		public Task<IFolder> GetFolderFromPathAsync(string path)
			=> Task.FromResult<IFolder>(new DiskFolder(path));
	}

	internal class DiskFile : IFile
	{
		public DiskFile(string path) => Path = System.IO.Path.GetFullPath(path);

		public string Name => System.IO.Path.GetFileName(Path);
		public string Path { get; }

		public Task<Stream> OpenAsync(FileAccess fileAccess)
			=> Task.FromResult<Stream>(fileAccess == FileAccess.Read
				? File.OpenRead(Path)
				: new FileStream(Path, FileMode.Open, System.IO.FileAccess.ReadWrite));
	}

	internal class DiskFolder : IFolder
	{
		public DiskFolder(string path) => Path = System.IO.Path.GetFullPath(path);

		public string Name => System.IO.Path.GetFileName(Path);
		public string Path { get; }

		/// <summary>Only ReplaceExisting is offered: an existing file of the name is emptied.</summary>
		public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
		{
			Directory.CreateDirectory(Path);
			var path = System.IO.Path.Combine(Path, desiredName);
			File.Create(path).Dispose();
			return Task.FromResult<IFile>(new DiskFile(path));
		}

		public Task<IList<IFile>> GetFilesAsync()
			=> Task.FromResult<IList<IFile>>(Directory.Exists(Path)
				? Directory.GetFiles(Path).Select(f => (IFile)new DiskFile(f)).ToList()
				: new List<IFile>());
	}
}
