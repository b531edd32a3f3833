using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Acr.UserDialogs;
using AndroidHost;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using Strings = Common.Core.Properties.Resources;

namespace ForumReg.Tests
{
	/// <summary>
	/// The server's INIT answer decides the start (InitHelper, run by ApplicationBase.OnStart): the app's
	/// version is 1.0.0 and the server's data file says which module, object and versions it knows.
	/// </summary>
	[Collection("App")]
	public class InitTests
	{
		/// <summary>The shipped data with its module's fields changed.</summary>
		static string Data(string name = "FORUMREG", string subject = "FORUM", string version = "1.0", string minVersion = "1.0")
		{
			var module = JObject.Parse(ServerFixture.ShippedData)["modules"][0];
			module["name"] = name;
			module["objects"] = new JArray(subject);
			module["version"] = version;
			module["minVersion"] = minVersion;
			return module.Root.ToString();
		}

		/// <summary>The addresses the app opened since its start.</summary>
		static readonly List<string> Opened = new List<string>();

		/// <summary>Starts the app on a server with the given data.</summary>
		static void Start(string data, Action<AppHost, ServerFixture> check)
		{
			Opened.Clear();
			Action<Uri> open = uri => Opened.Add(uri.ToString());
			Forms.UriOpened += open;
			try
			{
				using (var server = new ServerFixture(data))
				using (var host = AppHost.Start())
				{
					check(host, server);
					Assert.Empty(host.Looper.Crashes);
				}
			}
			finally
			{
				Forms.UriOpened -= open;
			}
		}

		static void AssertAlertThenClose(AppHost host, string text)
		{
			Assert.True(host.WaitFor(text), host.Screen());
			Assert.False(host.HasExited);
			host.Answer("OK");
			Assert.True(host.Pump(() => host.HasExited), host.Screen());
		}

		static void AssertGoesOn(AppHost host, ServerFixture server)
		{
			Assert.True(host.Pump(() => server.Output.Any(line => line.StartsWith("INIT"))), host.Screen());
			host.Pump(2000);
			Assert.False(host.HasExited);
			Assert.Empty(host.Platform.Dialogs);
			Assert.Empty(Opened);
			Assert.Contains("button " + Strings.Login, host.Screen());
		}

		[Fact]
		public void UnknownModuleAlertsAndCloses() =>
			Start(Data(name: "OTHER"), (host, server) => AssertAlertThenClose(host, $"{Strings.NoModule} \"FORUMREG\""));

		[Fact]
		public void WrongSubjectAlertsAndCloses() =>
			Start(Data(subject: "OTHER"), (host, server) => AssertAlertThenClose(host, $"{Strings.TheApplicationCanBeRunOnlyAtSubject} \"FORUM\""));

		/// <summary>A required version: the update provider opens the store page, the app says where to get it and closes.</summary>
		[Fact]
		public void RequiredVersionOpensTheStoreAndCloses() =>
			Start(Data(version: "9.0", minVersion: "9.0"), (host, server) =>
			{
				AssertAlertThenClose(host, $"{Strings.InstallNewVersionOfApplicationFrom} {Strings.PlayMarket}");
				Assert.StartsWith("market://details", Assert.Single(Opened));
			});

		/// <summary>A newer version that is not required: the update provider downloads the package INIT names and opens it; no alert, the app goes on.</summary>
		[Fact]
		public void NewerVersionDownloadsTheUpdateAndGoesOn() =>
			Start(Data(version: "9.0"), (host, server) =>
			{
				Assert.True(host.Pump(() => Opened.Count > 0), host.Screen());
				var path = new Uri(Assert.Single(Opened)).LocalPath;
				Assert.Equal(Path.Combine(Forms.DataFolder, "temp", "update.apk"), path);
				using (var client = new HttpClient())
					Assert.Equal(client.GetByteArrayAsync(server.BaseUrl + "/getfile.ashx?id=FORUMREG-9.0").Result, File.ReadAllBytes(path));
				Assert.Contains(Strings.DownloadingUpdates, UserDialogs.Messages);
				Opened.Clear();
				AssertGoesOn(host, server);
			});
	}
}
