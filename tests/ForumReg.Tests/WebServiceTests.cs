/*
 * Calls repositories and helpers directly on the app's main loop through the fixture's Run, with
 * one ServerFixture and its host shared by the whole class. The constructor starts the app on that
 * fixture, points Settings.Url at it and clears the toasts, so each test begins from the same URL
 * with no toasts; tests that need a user sign in themselves through signIn. shown polls the locked
 * toast list. The password tests open a further ServerFixture for their duration, and the
 * connection tests point Execute at a free port or at a local HttpListener.
 */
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
using Common.Core.Model;
using Common.Core.Properties;
using Common.Core.Repository;
using Common.Core.Tools.RequestHandling;
using Common.Core.ViewModel;
using Common.Core.WebService;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ForumReg.Tests
{
	/// <summary>
	/// The repositories and helpers that talk to the service, run on the app's main loop against the
	/// server stand-in.
	/// </summary>
	[Collection("App")]
	public class WebServiceTests : IClassFixture<ServerFixture>
	{
		private readonly ServerFixture _server;

		public WebServiceTests(ServerFixture server)
		{
			_server = server;
			// Starts the app on the shared fixture so Run has a loop to work on.
			server.StartApp();
			Settings.Url = server.ServiceUrl;
			lock (UserDialogs.Messages)
				UserDialogs.Messages.Clear();
		}

		/// <summary>
		/// Tests pass 0 where the toast should already be there when the call returns.
		/// </summary>
		private bool shown(string text, int waitMs = 3000) =>
			_server.Host.Pump(() => { lock (UserDialogs.Messages) return UserDialogs.Messages.Contains(text); }, waitMs);

		/// <summary>
		/// Signs in through LoginHelper against the current Settings.Url, remembering the account
		/// only when asked.
		/// </summary>
		private LoginInfo signIn(string login, string password, bool remember = false) =>
			_server.Run(() => LoginHelper.Login(login, password, remember, Settings.Url));

		[Fact]
		public void Contacts_ComeByIdAndByLogin_UnknownOnesLeftOut()
		{
			Assert.True(signIn("user", "pass123").Success);

			// Unknown ids are left out, and the rest keep the order asked for.
			var byId = _server.Run(() => ContactsRepository.UpdateContacts(new List<string> { "2", "10", "99" }, false, false));
#pragma warning disable CS0618
			var byLogin = _server.Run(() => ContactsRepository.UpdateContactsInfo(new List<string> { "admin", "secretary" }, true));
#pragma warning restore CS0618

			Assert.Equal(new[] { "2", "10" }, byId.Select(c => c.UserId));
			Assert.Equal(new[] { "admin", "secretary" }, byLogin.Select(c => c.UserId));
			var admin = byLogin[0];
			Assert.Equal(("Olena Koval", "+380504445566", "admin@forum.example", "b2e4"), (admin.Name, admin.Phone, admin.Email, admin.Hash));
			// Both lookups reach the same two users, so the names match.
			Assert.Equal(byId.Select(c => c.Name), byLogin.Select(c => c.Name));
		}

		[Fact]
		public void UserParameters_AreFetchedOncePerLogin()
		{
			Assert.True(signIn("user", "pass123").Success);

			var first = _server.Run(() => UserRepository.GetUserParameters("secretary"));
			var again = _server.Run(() => UserRepository.GetUserParameters("secretary"));
			var unknown = _server.Run(() => UserRepository.GetUserParameters("nobody"));

			Assert.Equal(("10", "Maria Shevchenko"), (first.UserId, first.Name));
			// The second call gives back the very same object, so the parameters are kept per
			// login rather than fetched again; an unknown login gives null.
			Assert.Same(first, again);
			Assert.Null(unknown);
		}

		[Fact]
		public void Location_ThePointsSentAreKeptOnTheTrack()
		{
			Assert.True(signIn("user", "pass123").Success);

			// The tracking parameters give a track id and the URL to send points to.
			var tracking = _server.Run(() => LocationRepository.GetTrackingParameters("02:00:00:aa:bb:cc"));
			_server.Run(() => LocationRepository.TrackLocation(tracking.TrackId, 50.45, 30.52, tracking.Url));
			_server.Run(() => LocationRepository.TrackLocation(tracking.TrackId, 50.46, 30.53, tracking.Url));

			using (var client = new HttpClient())
			{
				// The server gives back the points of the track in the order they were sent.
				var points = JArray.Parse(client.GetStringAsync($"{tracking.Url}?id={tracking.TrackId}").Result);
				Assert.Equal("[[50.45,30.52],[50.46,30.53]]", points.ToString(Newtonsoft.Json.Formatting.None));
			}
			// An unknown track id is refused, and the HttpRequestException reaches the test
			// through Run.
			Assert.Throws<HttpRequestException>(() => _server.Run(() => LocationRepository.TrackLocation(tracking.TrackId + 100, 1, 1, tracking.Url)));
		}

		[Fact]
		public void UploadedFile_DownloadsTheSame_WithProgressTo100()
		{
			var text = string.Concat(Enumerable.Range(0, 5000).Select(i => $"line {i}\n"));
			// The upload reply is JSON holding the file's URL and name.
			var reply = JObject.Parse(_server.Run(() => FileUploaderPCL.UploadFile("report.txt", Encoding.UTF8.GetBytes(text))));
			var url = (string)reply["URL"];

			var path = _server.Run(() => FileDownloader.DownloadFile(Directory.CreateTempSubdirectory().FullName, "copy.txt", url, showProgress: true));
			var downloaded = _server.Run(() => FileDownloader.DownloadString(url));

			Assert.Equal("report.txt", (string)reply["FILENAME"]);
			Assert.Equal(text, File.ReadAllText(path));
			Assert.Equal(text, downloaded);
			// The progress toast reaches 100% while the file downloads.
			Assert.True(shown($"{Resources.Loading} 100%"));
			// A URL that does not exist throws rather than giving an empty string.
			Assert.Throws<HttpRequestException>(() => _server.Run(() => FileDownloader.DownloadString(url + "x")));
		}

		[Fact]
		public void DownloadFile_CancelledInProgress_ReturnsNullAndCallsOnCancel()
		{
			// 8 << 20 is 8 MiB of zeros, so the download lasts long enough to be cancelled.
			var url = (string)JObject.Parse(_server.Run(() => FileUploaderPCL.UploadFile("big.bin", new byte[8 << 20])))["URL"];
			var folder = Directory.CreateTempSubdirectory().FullName;
			var cancelled = false;

			// Lets work already queued on the loop run before the download starts.
			_server.Host.Pump(() => true);
			// Started without Run, so the test keeps control while the download runs and can
			// cancel it.
			var download = FileDownloader.DownloadFile(folder, "big.bin", url, true, true, () => cancelled = true);
			Assert.True(shown($"{Resources.Loading} 1%", 10000));
			// Cancelling the progress dialog stands for the user tapping cancel.
			UserDialogs.CancelProgress();

			Assert.True(_server.Host.Pump(() => download.IsCompleted));
			// A cancelled download gives null and calls the onCancel action.
			Assert.Null(download.Result);
			Assert.True(cancelled);
			// The cancel closed the dialog: a later download shows its own.
			lock (UserDialogs.Messages)
				UserDialogs.Messages.Clear();
			Assert.NotNull(_server.Run(() => FileDownloader.DownloadFile(folder, "again.bin", url, true)));
			Assert.True(shown($"{Resources.Loading} 100%"));
		}

		[Fact]
		public void ChangePassword_WrongOldOrEmpty_ChangesNothing()
		{
			using (new ServerFixture())
			{
				Assert.True(signIn("admin", "admin123").Success);

				// An empty old password gives null.
				Assert.Null(_server.Run(() => ChangePasswordHelper.ChangePasssword("", "new1", false)));
				var wrong = _server.Run(() => ChangePasswordHelper.ChangePasssword("bad", "new1", false));

				Assert.False(wrong.Success);
				Assert.Equal("The old password is wrong", wrong.FailReason);
				// The failure reason is also shown as a toast.
				Assert.True(shown("The old password is wrong", 0));
				// The old password still signs in, so nothing was changed.
				Assert.True(signIn("admin", "admin123").Success);
			}
		}

		[Fact]
		public void ChangePassword_NextSignInNeedsTheNewOne_RememberedAccountHoldsIt()
		{
			using (new ServerFixture())
			{
				Assert.True(signIn("admin", "admin123", remember: true).Success);

				var changed = _server.Run(() => ChangePasswordHelper.ChangePasssword("admin123", "secret9", true));

				// The remembered account is stored with the login in capitals and now holds the
				// new password.
				var account = Settings.Utility.FindAccountForService(Settings.ServerId);
				Assert.True(changed.Success);
				Assert.Equal(("ADMIN", "secret9"), (account.Login, account.Password));
				Assert.False(signIn("admin", "admin123").Success);
				Assert.True(signIn("admin", "secret9").Success);
			}
		}

		[Fact]
		public void HandleRequestResult_ShowsTheResultsMessageOrTheDefault()
		{
			// Without a RequestResult the result counts as null and nothing is toasted.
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
			Assert.True(shown("Not saved") && shown("Saved"));
			// The result's own error message is shown instead of DefaultErrorMessage.
			Assert.False(shown("Failed", 0));
		}

		[Fact]
		public void Execute_NoServer_ReturnsDefaultAfterAToast()
		{
			// Nothing listens on a free port, so the request cannot connect.
			Settings.Url = $"http://127.0.0.1:{ServerFixture.FreePort()}/webservice.asmx";

			var result = _server.Run(() => WebServiceHelper.Execute<InitResult>("INIT", new object()));

			// Execute gives null and toasts CannotConnectToServer instead of throwing.
			Assert.Null(result);
			Assert.True(shown(Resources.CannotConnectToServer, 0));
		}

		[Fact]
		public void Execute_EmptyReply_TriesEachTimeThenToasts_Cancelled_TriesNone()
		{
			var url = $"http://127.0.0.1:{ServerFixture.FreePort()}/";
			var tries = 0;
			// A listener that closes every request with an empty reply and counts the requests.
			using (var listener = new HttpListener { Prefixes = { url } })
			{
				listener.Start();
				_ = Task.Run(async () =>
				{
					while (listener.IsListening)
					{
						var context = await listener.GetContextAsync();
						Interlocked.Increment(ref tries);
						context.Response.Close();
					}
				});

				// TryConnectCount of 2 makes Execute try twice after empty replies before giving
				// up.
				var result = _server.Run(() => WebServiceHelper.Execute<Dictionary<string, object>>("CHECKPASSRECOVERY", new object(),
					new ExecuteParameters { CustomUrl = url + "webservice.asmx", TryConnectCount = 2 }));
				// An already cancelled token sends no request and gives null.
				var cancelled = _server.Run(() => WebServiceHelper.Execute<Dictionary<string, object>>("CHECKPASSRECOVERY", new object(),
					new ExecuteParameters { CustomUrl = url + "webservice.asmx", CancellationToken = new CancellationToken(true) }));

				Assert.Null(result);
				Assert.Null(cancelled);
				Assert.Equal(2, tries);
				// Exactly one toast in all: the failed tries toast once, and the cancelled call
				// toasts nothing.
				Assert.Single(UserDialogs.Messages, Resources.CannotConnectToServer);
			}
		}
	}
}
