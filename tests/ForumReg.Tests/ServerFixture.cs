using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using AndroidHost;
using Common.Core.Helpers;
using Xunit;

namespace ForumReg.Tests
{
	/// <summary>
	/// Runs the web service stand-in (stubs/Server) on a free port of this machine, with the shipped
	/// data file or a given one, and points Settings.Url at it. StartApp makes sure an app is running
	/// for the code that needs ApplicationBase.Current.
	/// </summary>
	public sealed class ServerFixture : IDisposable
	{
		private readonly Process _process;
		private readonly List<string> _output = new List<string>();

		static ServerFixture()
		{
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("APP_DATA_DIR")))
				Environment.SetEnvironmentVariable("APP_DATA_DIR", Directory.CreateTempSubdirectory("forumreg-tests").FullName);
		}

		public ServerFixture() : this(null) { }

		/// <param name="dataJson">The data file's text; null for the shipped stubs/Server/data.json.</param>
		/// <remarks>Internal: a class fixture may have one public constructor.</remarks>
		internal ServerFixture(string dataJson)
		{
			var port = FreePort();
			BaseUrl = $"http://127.0.0.1:{port}";
			var args = $"\"{ServerDll}\" --urls {BaseUrl}";
			if (dataJson != null)
			{
				var file = Path.GetTempFileName();
				File.WriteAllText(file, dataJson);
				args += $" --data \"{file}\"";
			}
			_process = Process.Start(new ProcessStartInfo("dotnet", args) { RedirectStandardOutput = true, RedirectStandardError = true });
			_process.OutputDataReceived += (s, e) => { lock (_output) if (e.Data != null) _output.Add(e.Data); };
			_process.BeginOutputReadLine();
			_process.BeginErrorReadLine();
			using (var client = new HttpClient())
			{
				for (var stop = DateTime.UtcNow.AddSeconds(30); ; System.Threading.Thread.Sleep(100))
				{
					try
					{
						if (client.GetAsync(ServiceUrl).Result.StatusCode == HttpStatusCode.OK)
							break;
					}
					catch (AggregateException) when (DateTime.UtcNow < stop && !_process.HasExited) { }
				}
			}
			Settings.Url = ServiceUrl;
		}

		/// <summary>Like http://127.0.0.1:PORT.</summary>
		public string BaseUrl { get; }

		/// <summary>The service address, the form Settings.Url takes.</summary>
		public string ServiceUrl => BaseUrl + "/webservice.asmx";

		/// <summary>The server's console lines so far (the SMS and e-mail codes it "sends" among them).</summary>
		public string[] Output
		{
			get { lock (_output) return _output.ToArray(); }
		}

		public static string RepoRoot
		{
			get
			{
				var dir = new DirectoryInfo(AppContext.BaseDirectory);
				while (!File.Exists(Path.Combine(dir.FullName, "ForumReg.sln")))
					dir = dir.Parent;
				return dir.FullName;
			}
		}

		public static string ShippedData => File.ReadAllText(Path.Combine(RepoRoot, "stubs", "Server", "data.json"));

		private static string ServerDll
		{
			get
			{
				var configuration = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent.Name;
				return Path.Combine(RepoRoot, "stubs", "Server", "bin", configuration, "net10.0", "Server.dll");
			}
		}

		public static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>The app started by StartApp.</summary>
		public AppHost Host { get; private set; }

		/// <summary>Starts the app through the Android host, once, for the code that needs ApplicationBase.Current.</summary>
		public void StartApp()
		{
			if (Host == null)
				Host = AppHost.Start();
		}

		/// <summary>Runs the work on the app's main loop, as the app would, until it ends.</summary>
		public T Run<T>(Func<Task<T>> work)
		{
			Host.Pump(() => true);
			var task = work();
			Assert.True(Host.Pump(() => task.IsCompleted, 60000), "Still running");
			return task.GetAwaiter().GetResult();
		}

		public void Run(Func<Task> work) => Run(async () => { await work(); return true; });

		public void Dispose()
		{
			Host?.Dispose();
			if (!_process.HasExited)
				_process.Kill();
			_process.Dispose();
		}
	}
}
