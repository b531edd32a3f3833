using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.Model;
using Common.Core.Properties;
using Common.Core.Repository;
using Common.Core.Tools.RequestHandling;
using Common.Core.ViewModel;
using Common.Core.WebService;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace ForumReg.Tests
{
	[Collection("App")]
	public class WebServiceTests : IClassFixture<ServerFixture>
	{
		private readonly ServerFixture _server;

		public WebServiceTests(ServerFixture server)
		{
			_server = server;
			server.StartApp();
			Settings.Url = server.ServiceUrl;
			lock (UserDialogs.Messages)
				UserDialogs.Messages.Clear();
		}

		private static bool Shown(string text, int waitMs = 3000)
		{
			for (var stop = DateTime.UtcNow.AddMilliseconds(waitMs); ; Thread.Sleep(50))
			{
				lock (UserDialogs.Messages)
					if (UserDialogs.Messages.Contains(text))
						return true;
				if (DateTime.UtcNow > stop)
					return false;
			}
		}

		private static async Task signIn(string login, string password, bool remember = false)
		{
			var info = await LoginHelper.Login(login, password, remember, Settings.Url);
			Assert.True(info.Success);
		}

		[Theory]
		[InlineData("allowed", ApplicationMode.Ok)]
		[InlineData("unknown module", ApplicationMode.NoModule)]
		[InlineData("wrong subject", ApplicationMode.ErrorSubject)]
		[InlineData("newer version", ApplicationMode.UpdateAvailable)]
		[InlineData("required version", ApplicationMode.NewVersion)]
		public async Task Init_TellsWhetherThisModuleAndVersionMayRun(string data, int status)
		{
			var version = Version.Parse(DependencyService.Get<IVersionProvider>().VersionName);
			var next = new Version(version.Major + 1, 0).ToString();
			var module = JObject.Parse(ServerFixture.ShippedData)["modules"][0];
			module["version"] = module["minVersion"] = version.ToString();
			if (data == "unknown module") module["name"] = "OTHER";
			if (data == "wrong subject") module["objects"] = new JArray("ELSEWHERE");
			if (data == "newer version") module["version"] = next;
			if (data == "required version") module["version"] = module["minVersion"] = next;

			using (new ServerFixture(module.Root.ToString()))
			{
				var result = await InitRepository.Init();
				Assert.Equal(status, result.Status);
			}
		}

		[Fact]
		public async Task Contacts_ComeByIdAndByLogin_UnknownOnesLeftOut()
		{
			await signIn("user", "pass123");

			var byId = await ContactsRepository.UpdateContacts(new List<string> { "2", "10", "99" }, false, false);
#pragma warning disable CS0618
			var byLogin = await ContactsRepository.UpdateContactsInfo(new List<string> { "admin", "secretary" }, true);
#pragma warning restore CS0618

			Assert.Equal(new[] { "2", "10" }, byId.Select(c => c.UserId));
			Assert.Equal(new[] { "admin", "secretary" }, byLogin.Select(c => c.UserId));
			var admin = byLogin[0];
			Assert.Equal(("Olena Koval", "+380504445566", "admin@forum.example", "b2e4"), (admin.Name, admin.Phone, admin.Email, admin.Hash));
			Assert.Equal(byId.Select(c => c.Name), byLogin.Select(c => c.Name));
		}

		[Fact]
		public async Task UserParameters_AreFetchedOncePerLogin()
		{
			await signIn("user", "pass123");

			var first = await UserRepository.GetUserParameters("secretary");
			var again = await UserRepository.GetUserParameters("secretary");
			var unknown = await UserRepository.GetUserParameters("nobody");

			Assert.Equal(("10", "Maria Shevchenko"), (first.UserId, first.Name));
			Assert.Same(first, again);
			Assert.Null(unknown);
		}

		[Fact]
		public async Task Location_ThePointsSentAreKeptOnTheTrack()
		{
			await signIn("user", "pass123");

			var tracking = await LocationRepository.GetTrackingParameters("02:00:00:aa:bb:cc");
			await LocationRepository.TrackLocation(tracking.TrackId, 50.45, 30.52, tracking.Url);
			await LocationRepository.TrackLocation(tracking.TrackId, 50.46, 30.53, tracking.Url);
			var unknownTrack = LocationRepository.TrackLocation(tracking.TrackId + 100, 1, 1, tracking.Url);

			using (var client = new HttpClient())
			{
				var points = JArray.Parse(await client.GetStringAsync($"{tracking.Url}?id={tracking.TrackId}"));
				Assert.Equal("[[50.45,30.52],[50.46,30.53]]", points.ToString(Newtonsoft.Json.Formatting.None));
			}
			await Assert.ThrowsAsync<HttpRequestException>(() => unknownTrack);
		}

		[Fact]
		public async Task UploadedFile_DownloadsTheSame_WithProgressTo100()
		{
			var text = string.Concat(Enumerable.Range(0, 5000).Select(i => $"line {i}\n"));
			var reply = JObject.Parse(await FileUploaderPCL.UploadFile("report.txt", Encoding.UTF8.GetBytes(text)));
			var url = (string)reply["URL"];

			var path = await FileDownloader.DownloadFile(Directory.CreateTempSubdirectory().FullName, "copy.txt", url, showProgress: true);
			var downloaded = await FileDownloader.DownloadString(url);

			Assert.Equal("report.txt", (string)reply["FILENAME"]);
			Assert.Equal(text, File.ReadAllText(path));
			Assert.Equal(text, downloaded);
			Assert.True(Shown($"{Resources.Loading} 100%"));
			await Assert.ThrowsAsync<HttpRequestException>(() => FileDownloader.DownloadString(url + "x"));
		}

		[Fact]
		public async Task ChangePassword_WrongOldOrEmpty_ChangesNothing()
		{
			using (var server = new ServerFixture())
			{
				await signIn("admin", "admin123");

				Assert.Null(await ChangePasswordHelper.ChangePasssword("", "new1", false));
				var wrong = await ChangePasswordHelper.ChangePasssword("bad", "new1", false);

				Assert.False(wrong.Success);
				Assert.Equal("The old password is wrong", wrong.FailReason);
				Assert.True(Shown("The old password is wrong"));
				Assert.True((await LoginHelper.Login("admin", "admin123", false, Settings.Url)).Success);
			}
		}

		[Fact]
		public async Task ChangePassword_NextSignInNeedsTheNewOne_RememberedAccountHoldsIt()
		{
			using (var server = new ServerFixture())
			{
				await signIn("admin", "admin123", remember: true);

				var changed = await ChangePasswordHelper.ChangePasssword("admin123", "secret9", true);

				var account = Settings.Utility.FindAccountForService(Settings.ServerId);
				Assert.True(changed.Success);
				Assert.Equal(("ADMIN", "secret9"), (account.Login, account.Password));
				Assert.False((await LoginHelper.Login("admin", "admin123", false, Settings.Url)).Success);
				Assert.True((await LoginHelper.Login("admin", "secret9", false, Settings.Url)).Success);
			}
		}

		[Fact]
		public void HandleRequestResult_ShowsTheResultsMessageOrTheDefault()
		{
			var none = RequestHandler.HandleRequestResult(new RequestHandlingParameters());
			var failed = RequestHandler.HandleRequestResult(new RequestHandlingParameters
			{
				RequestResult = new RequestResult { ErrorMessage = "Not saved" },
				DefaultErrorMessage = "Failed"
			});
			var done = RequestHandler.HandleRequestResult(new RequestHandlingParameters
			{
				RequestResult = new RequestResult { Success = true },
				DefaultSuccessMessage = "Saved"
			});

			Assert.True(none.IsNull);
			Assert.True(failed.HasError);
			Assert.False(done.HasError || done.IsNull);
			Assert.True(Shown("Not saved") && Shown("Saved"));
			Assert.False(Shown("Failed", 0));
		}

		[Fact]
		public async Task Execute_NoServer_ReturnsDefaultAfterAToast()
		{
			Settings.Url = $"http://127.0.0.1:{ServerFixture.FreePort()}/webservice.asmx";

			var result = await WebServiceHelper.Execute<InitResult>("INIT", new object());

			Assert.Null(result);
			Assert.True(Shown(Resources.CannotConnectToServer, 0));
		}

		[Fact]
		public async Task Execute_EmptyReply_TriesEachTimeThenToasts_Cancelled_TriesNone()
		{
			var url = $"http://127.0.0.1:{ServerFixture.FreePort()}/";
			var tries = 0;
			using (var listener = new HttpListener { Prefixes = { url } })
			{
				listener.Start();
				_ = Task.Run(async () =>
				{
					while (listener.IsListening)
					{
						var context = await listener.GetContextAsync();
						tries++;
						context.Response.Close();
					}
				});

				var result = await WebServiceHelper.Execute<Dictionary<string, object>>("CHECKPASSRECOVERY", new object(),
					new ExecuteParameters { CustomUrl = url + "webservice.asmx", TryConnectCount = 2 });
				var cancelled = await WebServiceHelper.Execute<Dictionary<string, object>>("CHECKPASSRECOVERY", new object(),
					new ExecuteParameters { CustomUrl = url + "webservice.asmx", CancellationToken = new CancellationToken(true) });

				Assert.Null(result);
				Assert.Null(cancelled);
				Assert.Equal(2, tries);
				Assert.Single(UserDialogs.Messages, Resources.CannotConnectToServer);
			}
		}
	}
}
