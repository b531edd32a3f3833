/*
 * Runs SignatureManager jobs on the main loop of a fresh AppHost with a key made by
 * SignatureTestKey, answering their password and replace prompts through the host, then drives the
 * secure connection and the signature sign-in from the welcome page. Each instance has its own
 * login, so keys stored by other tests never match. The constructor clears the ticket, the
 * remember flag, the toasts and the held private key, and Dispose stops the host. Jobs are started
 * on the main thread with start and completed with finish, which pumps the loop so the dialogs
 * they open can be answered in between; run does both when no dialog is expected.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AndroidHost;
using Common.Core.Helpers;
using Common.Core.Tools;
using Common.Core.ViewModel;
using Common.EUSign;
using EUSettings = Common.EUSign.Helpers.EUSettings;
using Common.EUSign.Interfaces;
using Common.EUSign.Model;
using Xamarin.Forms;
using Xunit;
using R = Common.EUSign.Properties.Resources;
using Strings = Common.Core.Properties.Resources;

namespace ForumReg.Tests
{
	/// <summary>
	/// SignatureManager's jobs on a key made for the purpose, then the secure connection and the
	/// signature sign-in from the program's start against the server stand-in.
	/// </summary>
	[Collection("App")]
	public class SignatureTests : IDisposable
	{
		/// <summary>
		/// The password the key is made with, and the one typed into its prompts.
		/// </summary>
		private const string Password = "secret1";
		private AppHost _host;
		/// <summary>
		/// A login of its own per test instance, so stored keys from other tests never match.
		/// </summary>
		private readonly string _login = "user" + Guid.NewGuid().ToString("N");
		private readonly byte[] _key = SignatureTestKey.Make(Password);

		public SignatureTests()
		{
			Settings.Ticket = "";
			Settings.RememberMe = false;
			Acr.UserDialogs.UserDialogs.Messages.Clear();
			_host = AppHost.Start();
			// Drops any key held from an earlier test, so reading or signing asks for the password
			// again.
			SignatureManager.ResetPrivateKey();
		}

		public void Dispose() => _host.Dispose();

		private Task<T> start<T>(Func<Task<T>> job)
		{
			Task<T> task = null;
			// The job runs on the app's main loop, as it would in the app, and task is only
			// assigned once the loop runs it, hence the pump until it is set.
			Device.BeginInvokeOnMainThread(() => task = job());
			Assert.True(_host.Pump(() => task != null));
			return task;
		}

		private T finish<T>(Task<T> task)
		{
			// Waits up to 30000 ms, because key work can be slow, and shows the screen if it times
			// out.
			Assert.True(_host.Pump(() => task.IsCompleted, 30000), _host.Screen());
			return task.Result;
		}

		private T run<T>(Func<Task<T>> job) => finish(start(job));

		/// <summary>
		/// Finds a stored key by name, login and server;
		/// SavePrivateKey_AsksBeforeReplacingAKeyOfTheSameName shows the name matches regardless of
		/// case.
		/// </summary>
		private PrivateKey stored(string name) => DependencyService.Get<IEUStorage>().FindKey(name, _login, "server");

		private void enterPassword(string password, bool remember = false)
		{
			Assert.True(_host.WaitFor("button OK"), _host.Screen());
			// The password prompt's entry has an empty label, hence "entry :".
			_host.Type("entry :", password);
			if (remember)
				Assert.Null(_host.Do("toggle " + _host.Find("switch")));
			_host.Tap("button OK");
		}

		[Fact]
		public void SavePrivateKey_AsksBeforeReplacingAKeyOfTheSameName()
		{
			// Saving with a null password stores an empty one.
			Assert.True(run(() => SignatureManager.SavePrivateKey("user.p12", _key, null, _login, "server")));

			// A name that differs only in case counts as the same key, so the replace question
			// comes up.
			var again = start(() => SignatureManager.SavePrivateKey("USER.p12", _key, Password, _login, "server"));
			Assert.True(_host.WaitFor(R.ReplaceQuestion), _host.Screen());
			_host.Answer(R.No);
			// Answering No keeps the old key, with its empty password, and gives false.
			Assert.False(finish(again));
			Assert.Equal("", stored("user.p12").Password);

			again = start(() => SignatureManager.SavePrivateKey("USER.p12", _key, Password, _login, "server"));
			Assert.True(_host.WaitFor(R.ReplaceQuestion));
			_host.Answer(R.Yes);
			Assert.True(finish(again));
			// After Yes only the new spelling of the name is listed, and the stored key carries
			// the new password.
			Assert.Equal(new[] { "USER.p12" }, SignatureManager.GetPrivateKeysNames(_login, "server"));
			Assert.Equal(Password, stored("user.p12").Password);
		}

		[Fact]
		public void ReadPrivateKey_AsksThePassword_AWrongOneGivesTheHint_RememberKeepsIt()
		{
			run(() => SignatureManager.SavePrivateKey("key", _key, null, _login, "server", false));

			var read = start(() => SignatureManager.ReadPrivateKey("key", _login, "server", null));
			enterPassword("wrong");
			// A wrong password gives a failed result rather than an exception, and it is not
			// stored.
			var result = finish(read);
			Assert.False(result.Success);
			Assert.Equal($"{R.ReadingKeyError}. {R.PossiblyPasswordIsIncorrect}", result.Error);
			Assert.Equal("", stored("key").Password);

			read = start(() => SignatureManager.ReadPrivateKey("key", _login, "server", null));
			enterPassword(Password, true);
			Assert.True(finish(read).Success);
			Assert.Equal(Password, stored("key").Password);
		}

		[Fact]
		public void Sign_WithoutAKey_AsksToSpecifyOne()
		{
			EUSettings.UseHardwareKey = false;
			EUSettings.PrivateKeyName = "absent";
			// With the hardware key off and the named key absent, both Sign and SignOnce with no
			// key report NeedSpecifyPrivateKeyInSettings.
			Assert.Equal(R.NeedSpecifyPrivateKeyInSettings, run(() => SignatureManager.Sign(new byte[] { 1 }, null, _login, "server")).Error);
			Assert.Equal(R.NeedSpecifyPrivateKeyInSettings, run(() => SignatureManager.SignOnce(new byte[] { 1 }, null, null, null)).Error);
		}

		[Fact]
		public void Sign_WithTheStoredKey_AsksItsPassword()
		{
			run(() => SignatureManager.SavePrivateKey("key", _key, null, _login, "server", false));
			EUSettings.UseHardwareKey = false;
			EUSettings.PrivateKeyName = "key";
			var sign = start(() => SignatureManager.Sign(new byte[] { 1, 2 }, null, _login, "server"));
			enterPassword(Password);
			var result = finish(sign);
			Assert.True(result.Success, result.Error);
			// The signer's name comes from the key's certificate.
			Assert.Equal("user", result.Info.UserSign);
		}

		[Fact]
		public void SignOnce_ThenVerify_FailsOnceTheBytesChange()
		{
			var data = Encoding.UTF8.GetBytes("Minutes of the forum");
			var centers = SignatureManager.GetKCCs();
			var signed = run(() => SignatureManager.SignOnce(data, new PrivateKey { Name = "key", KeyData = _key }, Password, centers[1]));
			Assert.True(signed.Success, signed.Error);
			// The center is passed for this signing only; the center in settings stays the first
			// in the list.
			Assert.Equal(centers[0].Names, EUSettings.CertificationCenter.Names);

			var verified = run(() => SignatureManager.Verify(signed.Signature, data));
			Assert.True(verified.Success, verified.Error);
			Assert.Equal(("user", "ForumReg Test CA"), (verified.Info.UserSign, verified.Info.KeyCertificationCenter));

			// Flipping the lowest bit of the first byte is enough to make verification fail.
			data[0] ^= 1;
			Assert.Equal(R.VerificationError, run(() => SignatureManager.Verify(signed.Signature, data)).Error);
		}

		/// <summary>The pages that listen for hardware keys being plugged in.</summary>
		private static int keyListeners() => ((Delegate)typeof(SignatureManager).GetField(nameof(SignatureManager.HardwareKeysChanged),
			System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null))?.GetInvocationList().Length ?? 0;

		private void openSignInPage()
		{
			Assert.True(_host.WaitFor("button Login"), _host.Screen());
			_host.Tap("button Login");
			// "tabs:" on the screen shows the sign-in page with its tabs is open.
			Assert.True(_host.WaitFor("tabs:"), _host.Screen());
		}

		private void chooseKey(bool selfSigned = false)
		{
			// A self-signed key file is not issued by any known CA.
			var file = SignatureTestKey.MakeFile(Password, selfSigned);
			_host.Tap("button Choose");
			// The file picker prompt is answered with the path, and the file's name then appears
			// on the page.
			Assert.True(_host.WaitFor("answer with"), _host.Screen());
			_host.Answer(file);
			Assert.True(_host.WaitFor(Path.GetFileName(file)), _host.Screen());
		}

		/// <summary>
		/// Then, as the app is started again, the connection opens again before INIT once the key's password
		/// is given, an account remembered through it signs in by itself on the start after, and tapping the
		/// secure row on the sign-in page fills in its login.
		/// </summary>
		[Fact]
		public void SecureConnection_ThroughTheGateway_SignsInWithTheKey_AndOpensAgainAtTheStart()
		{
			// Declared with using, the server is disposed when the method ends, after the finally
			// block.
			using var server = new ServerFixture();
			// The count before the flow, to show the pages leave no key listener behind.
			var listeners = keyListeners();
			openSignInPage();
			// Tab 2 holds the connections.
			Assert.Null(_host.Do("tab 2"));
			_host.Tap("Add secure connection");
			Assert.True(_host.WaitFor("button Connect"), _host.Screen());
			_host.Type("entry Title", "Gateway");
			_host.Type("entry Secure gateway", "127.0.0.1");
			// The gateway is the test server, on loopback at its port.
			_host.Type("entry Port", new Uri(server.BaseUrl).Port.ToString());
			_host.Type("entry Web service URL", "http://forum.example/webservice.asmx");
			chooseKey();
			_host.Tap("button Connect");
			enterPassword(Password);
			try
			{
				Assert.True(_host.Pump(() => Settings.IsAutenticated && Settings.IsSecureConnection, 30000), _host.Screen());
				var connection = Settings.Urls.Single(u => u.IsSecure);
				// Settings.Url now points at the local relay's port and keeps the web service
				// URL's path.
				Assert.Equal(("Gateway", $"http://127.0.0.1:{connection.LocalPort}/webservice.asmx"), (connection.Title, Settings.Url));
				Assert.True(SignatureManager.IsSecureClientRunning());
				Assert.Equal(listeners, keyListeners());

				// The app ends, and its relay and open key with it; each start goes through a new one.
				void restart()
				{
					// Stopping the host alone leaves the relay and the held key; both are dropped
					// so each start opens a new connection.
					_host.Dispose();
					SignatureManager.SecurityDisconnect(Settings.Urls.Single(u => u.IsSecure).LocalPort);
					SignatureManager.ResetPrivateKey();
					_host = AppHost.Start();
					// The user answers the key's password once the welcome page has loaded.
					Assert.True(_host.WaitFor("button OK"), _host.Screen());
					// The prompt shows before the welcome page has loaded; pumping a while first
					// lets it load before the password is given.
					_host.Pump(2000);
					enterPassword(Password);
				}
				// Cleared so the check for CannotConnectToServer below only sees toasts from the
				// restarts.
				Acr.UserDialogs.UserDialogs.Messages.Clear();
				int inits() => server.Output.Count(l => l.StartsWith("INIT"));
				var before = inits();
				restart();
				// Each start sends exactly one INIT through its new connection.
				Assert.True(_host.Pump(() => inits() == before + 1), _host.Screen());
				openSignInPage();
				Assert.True(_host.WaitFor("switch off"), _host.Screen());
				// Turns remember on so the next start signs in by itself.
				Assert.Null(_host.Do("toggle " + _host.Find("switch")));
				_host.Type("entry " + Strings.UserLogin, "user");
				_host.Type("entry " + Strings.UserPassword, "pass123");
				_host.Tap("button " + Strings.Login);
				Assert.True(_host.WaitFor($"{Strings.Welcome}, user"), _host.Screen());

				restart();
				Assert.True(_host.WaitFor($"{Strings.Welcome}, user"), _host.Screen());
				// The second restart signed in by itself and sent one more INIT, with no
				// connection error toasted.
				Assert.Equal(before + 2, inits());
				Assert.DoesNotContain(Strings.CannotConnectToServer, Acr.UserDialogs.UserDialogs.Messages);

				// With remember off, the start after stays on the welcome page, so the sign-in
				// page can be opened.
				Settings.RememberMe = false;
				restart();
				openSignInPage();
				Assert.Null(_host.Do("tab 2"));
				// Tapping the secure connection's row fills its login into the entry on tab 1.
				ConnectionsTests.tap(_host, "http://forum.example/webservice.asmx", "row");
				Assert.Null(_host.Do("tab 1"));
				Assert.True(_host.WaitFor($"entry {Strings.UserLogin}: user"), _host.Screen());
				_host.Dispose();
				// The relay is stopped here; the finally block only puts the settings back.
				SignatureManager.SecurityDisconnect(Settings.Urls.Single(u => u.IsSecure).LocalPort);
			}
			finally
			{
				// Drops the secure connections and restores the server's URL, so later tests start
				// with plain connections only.
				Settings.Urls = new ObservableCollectionFast<UrlSettingsViewModel.WebServiceURLViewModel>(Settings.Urls.Where(u => !u.IsSecure));
				Settings.Url = server.ServiceUrl;
				Settings.RememberMe = false;
			}
		}

		[Fact]
		public void SignatureLogin_AKeyOfNoKnownCAOrAWrongPasswordIsRefused_TheRightOneSignsIn()
		{
			using var server = new ServerFixture();
			var listeners = keyListeners();
			openSignInPage();
			// The DS button opens the key-based sign-in.
			_host.Tap("button " + Common.Core.Properties.Resources.DS);
			Assert.True(_host.WaitFor("button Choose"), _host.Screen());
			// A self-signed key is refused with a toast, before any sign-in.
			chooseKey(true);
			_host.Type("entry Password", Password);
			_host.Tap("button Login");
			Assert.True(_host.Pump(() => Acr.UserDialogs.UserDialogs.Messages.Contains("The certificate is not issued by a known CA")), _host.Screen());
			Assert.False(Settings.IsAutenticated);

			// A valid key with a wrong password toasts the reading error.
			chooseKey();
			_host.Type("entry Password", "wrong");
			_host.Tap("button Login");
			Assert.True(_host.Pump(() => Acr.UserDialogs.UserDialogs.Messages.Contains($"{R.ReadingKeyError}. {R.PossiblyPasswordIsIncorrect}")), _host.Screen());

			_host.Type("entry Password", Password);
			// Pressing enter in the password entry signs in just as the Login button does.
			Assert.Null(_host.Do("enter " + _host.Find("entry Password")));
			Assert.True(_host.Pump(() => Settings.IsAutenticated && Settings.UserLogin == "user", 30000), _host.Screen());
			// Once signed in, the key listeners go back to the count before the flow.
			Assert.True(_host.Pump(() => keyListeners() == listeners), _host.Screen());
		}
	}
}
