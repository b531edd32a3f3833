// Stands in for Xamarin.Forms.Platform.Android's Forms class and the platform services it installs:
// Forms.Init readies Xamarin.Forms on this machine as Android's platform would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static bool IsInitialized { get; private set; }
		public static Context Context { get; private set; }
		/// <summary>Addresses the app asked to open (Device.OpenUri), the last one last.</summary>
		public static List<Uri> OpenedUris { get; } = new List<Uri>();
		public static event Action<Uri> UriOpened;

		/// <summary>The app's private folder: APP_DATA_DIR when set, else LocalApplicationData/ForumReg.</summary>
		public static string DataFolder => Plugins.Shared.DataFolder;

		/// <summary>
		/// The bundle is ignored, and no activity, renderers or resources are set up, unlike
		/// Xamarin.Forms' Android Init; only device services, idiom, flags and two dependencies are
		/// installed.
		/// </summary>
		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			if (Looper.Main == null)
				Looper.Prepare();
			Device.PlatformServices = new PlatformServices(Looper.Main);
			Device.Info = new PhoneInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			Device.SetFlowDirection(FlowDirection.LeftToRight);
			Device.SetFlags(new List<string>());
			Ticker.SetDefault(null);
			DependencyService.Register<ISystemResourcesProvider, SystemResources>();
			DependencyService.Register<IDeserializer, PropertyStore>();
			IsInitialized = true;
		}

		internal static void OpenUri(Uri uri)
		{
			// Records the address and raises UriOpened, where Android would start an activity for
			// it.
			OpenedUris.Add(uri);
			UriOpened?.Invoke(uri);
		}

		class PhoneInfo : DeviceInfo
		{
			public PhoneInfo() => CurrentOrientation = DeviceOrientation.Portrait;
			/// <summary>
			/// A fixed portrait phone of 1080 by 1920 pixels at scale 3, where Xamarin.Forms reads
			/// these values from the device display.
			/// </summary>
			public override Size PixelScreenSize => new Size(1080, 1920);
			public override Size ScaledScreenSize => new Size(360, 640);
			public override double ScalingFactor => 3;
		}

		class LoopTicker : Ticker
		{
			readonly Looper _looper;
			public LoopTicker(Looper looper) => _looper = looper;
			protected override void EnableTimer() => _looper.Frames = () => SendSignals();
			protected override void DisableTimer() => _looper.Frames = null;
		}

		class SystemResources : ISystemResourcesProvider
		{
			/// <summary>
			/// Always an empty dictionary, where Xamarin.Forms on Android fills in the
			/// Device.Styles entries.
			/// </summary>
			public IResourceDictionary GetSystemResources() => new ResourceDictionary();
		}

		/// <summary>Application.Properties, kept in a file of the app's folder.</summary>
		class PropertyStore : IDeserializer
		{
			static string FilePath => Path.Combine(DataFolder, "PropertyStore.forms");
			static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>));

			public Task<IDictionary<string, object>> DeserializePropertiesAsync()
			{
				if (!File.Exists(FilePath))
					return Task.FromResult<IDictionary<string, object>>(null);
				using (var stream = File.OpenRead(FilePath))
					return Task.FromResult((IDictionary<string, object>)Serializer.ReadObject(stream));
			}

			public Task SerializePropertiesAsync(IDictionary<string, object> properties)
			{
				using (var stream = File.Create(FilePath))
					Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
				return Task.CompletedTask;
			}
		}

		class UserStore : IIsolatedStorageFile
		{
			static string Full(string path) => Path.Combine(DataFolder, "isolated", path);
			public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
				return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
			}
		}

		class PlatformServices : IPlatformServices
		{
			static Assembly[] _assemblies;
			readonly Looper _looper;
			public PlatformServices(Looper looper) => _looper = looper;

			public bool IsInvokeRequired => !_looper.IsMainThread;
			public string RuntimePlatform => Device.Android;
			/// <summary>
			/// Always Light, where Xamarin.Forms on Android follows the system's night mode.
			/// </summary>
			public OSAppTheme RequestedTheme => OSAppTheme.Light;
			public void BeginInvokeOnMainThread(Action action) => _looper.Enqueue(action);
			public void StartTimer(TimeSpan interval, Func<bool> callback) => _looper.StartTimer(interval, callback);
			public Ticker CreateTicker() => new LoopTicker(_looper);
			public void OpenUriAction(Uri uri) => OpenUri(uri);
			public void QuitApplication() => Java.Lang.JavaSystem.Exit(0);
			public Color GetNamedColor(string name) => Color.Default;
			public string GetHash(string input) => GetMD5Hash(input);
			public string GetMD5Hash(string input)
			{
				using (var md5 = MD5.Create())
					return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
			}
			/// <summary>
			/// Always zero size, where the Android platform measures the native view.
			/// </summary>
			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
			public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
			{
				var response = await new HttpClient().GetAsync(uri, cancellationToken);
				return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync() : null;
			}
			public IIsolatedStorageFile GetUserStoreForApplication() => new UserStore();

			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
			{
				switch (size)
				{
					case NamedSize.Micro: return 10;
					case NamedSize.Small: return 14;
					case NamedSize.Medium: return 17;
					case NamedSize.Large: return 22;
					case NamedSize.Title: return 24;
					case NamedSize.Caption: return 12;
					case NamedSize.Body:
					case NamedSize.Subtitle: return 16;
					default: return 14;
				}
			}

			/// <summary>Every assembly of the app's folder, loaded, so that DependencyService finds each [assembly: Dependency].</summary>
			public Assembly[] GetAssemblies()
			{
				if (_assemblies != null)
					return _assemblies;
				var loaded = new List<Assembly>();
				foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
				{
					try { loaded.Add(Assembly.Load(AssemblyName.GetAssemblyName(file))); }
					catch (Exception) { }
				}
				return _assemblies = loaded.ToArray();
			}
		}
	}
}
