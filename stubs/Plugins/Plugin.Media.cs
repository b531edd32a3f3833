// Stands in for Plugin.Media: the gallery and the camera are replaced by the path of a file on this
// machine that the user types in a prompt on the top page.
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Plugins;

namespace Plugin.Media.Abstractions
{
	public class PickMediaOptions { }

	public class StoreCameraMediaOptions { }

	public class StoreVideoOptions : StoreCameraMediaOptions { }

	public class MediaFile
	{
		public MediaFile(string path) => Path = path;

		public string Path { get; }

		public Stream GetStream() => File.OpenRead(Path);
	}

	public interface IMedia
	{
		Task<bool> Initialize();
		bool IsCameraAvailable { get; }
		bool IsTakePhotoSupported { get; }
		bool IsPickPhotoSupported { get; }
		bool IsTakeVideoSupported { get; }
		bool IsPickVideoSupported { get; }
		Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
		Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
		Task<MediaFile> PickVideoAsync();
		Task<MediaFile> TakeVideoAsync(StoreVideoOptions options);
	}
}

namespace Plugin.Media
{
	public static class CrossMedia
	{
		public static IMedia Current { get; } = new MediaImplementation();
	}

	internal class MediaImplementation : IMedia
	{
		public Task<bool> Initialize() => Task.FromResult(true);
		/// <summary>
		/// These flags and Initialize are fixed to true here, where Plugin.Media reports what the
		/// device offers.
		/// </summary>
		public bool IsCameraAvailable => true;
		public bool IsTakePhotoSupported => true;
		public bool IsPickPhotoSupported => true;
		public bool IsTakeVideoSupported => true;
		public bool IsPickVideoSupported => true;

		/// <summary>
		/// The options are ignored here, unlike Plugin.Media, which applies them to the picked or
		/// taken media.
		/// </summary>
		public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => ask("Pick a photo");
		public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => ask("Take a photo");
		public Task<MediaFile> PickVideoAsync() => ask("Pick a video");
		public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options) => ask("Take a video");

		private static async Task<MediaFile> ask(string title)
		{
			var path = await Shared.AskForFile(title);
			return path == null ? null : new MediaFile(path);
		}
	}
}
