/*
 * Drives each sign-in path through the UI of a started AppHost: password, a code by SMS or e-mail,
 * QR, provider tokens, a forgotten password and a password change. Each test begins with
 * openSignIn, which clears the toast list and taps Login on the welcome page. Toasts are checked
 * with toasted, codes the server sends are read from its output with code, and signedInAs waits
 * for the welcome line and checks for crashes. Settings outlive a host, so a second AppHost.Start
 * on the same server shows what was remembered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Acr.UserDialogs;
using AndroidHost;
using Common.Core.Helpers;
using Common.Core.View;
using Xamarin.Forms;
using Xunit;
using Strings = Common.Core.Properties.Resources;

namespace ForumReg.Tests
{
	/// <summary>
	/// Every sign-in path as a user takes it: from the welcome page's Login button, against the server stand-in.
	/// </summary>
	[Collection("App")]
	public class SignInTests
	{
		private static AppHost openSignIn()
		{
			// The app's loop adds to Messages too, so it is locked; clearing it first lets toasted
			// see only this test's toasts.
			lock (UserDialogs.Messages)
				UserDialogs.Messages.Clear();
			var host = AppHost.Start();
			Assert.True(host.WaitFor("button " + Strings.Login), host.Screen());
			host.Tap("button " + Strings.Login);
			// The sign-in page sits inside AuthenticationPage, so the top page's Parent is
			// checked.
			Assert.True(host.Pump(() => host.Platform.TopPage?.Parent is AuthenticationPage), host.Screen());
			return host;
		}

		/// <summary>
		/// Polls the locked toast list for up to 5000 ms.
		/// </summary>
		private static bool toasted(AppHost host, string text) =>
			host.Pump(() => { lock (UserDialogs.Messages) return UserDialogs.Messages.Contains(text); }, 5000);

		private static void signedInAs(AppHost host, string login)
		{
			Assert.True(host.WaitFor($"{Strings.Welcome}, {login}"), host.Screen());
			Assert.Empty(host.Looper.Crashes);
		}

		private static void typePassword(AppHost host, string login, string password)
		{
			host.Type("entry " + Strings.UserLogin, login);
			host.Type("entry " + Strings.UserPassword, password);
			host.Tap("button " + Strings.Login);
		}

		/// <summary>The code the server "sent" to the address, the nth time (from 1).</summary>
		private static string code(ServerFixture server, AppHost host, string to, int nth = 1)
		{
			string[] lines = null;
			// Each poll filters the output again for lines that say a code was sent to this
			// address, and stops once there are at least nth of them.
			Assert.True(host.Pump(() => (lines = server.Output.Where(l => l.Contains($" sent to {to}: ")).ToArray()).Length >= nth, 5000));
			// The code is the last space-separated word of the nth line; with nth = 2 it comes
			// from lines[1].
			return lines[nth - 1].Substring(lines[nth - 1].LastIndexOf(' ') + 1);
		}

		[Fact]
		public void PasswordSignInAndRememberedNextStart()
		{
			using (var server = new ServerFixture())
			{
				using (var host = openSignIn())
				{
					// Tapping Login with both fields empty toasts EnterLoginAndPassword.
					host.Tap("button " + Strings.Login);
					Assert.True(toasted(host, Strings.EnterLoginAndPassword));

					typePassword(host, "user", "wrong");
					Assert.True(toasted(host, "Wrong login or password"));
					Assert.False(Settings.IsAutenticated);

					// The remember switch is turned on only if it shows off; Do returns null when
					// the action succeeds.
					if (host.Screen().Contains("switch off"))
						Assert.Null(host.Do("toggle " + host.Find("switch")));
					typePassword(host, "user", "pass123");
					signedInAs(host, "user");
				}

				// A new host on the same server signs in by itself because the account was
				// remembered.
				using (var host = AppHost.Start())
					signedInAs(host, "user");
			}
		}

		[Theory]
		[InlineData(true, "+380501112233")]
		[InlineData(false, "user@forum.example")]
		public void CodeSentBySmsOrEmail(bool isSms, string to)
		{
			using (var server = new ServerFixture())
			using (var host = openSignIn())
			{
				// isSms chooses the button, the prompt toast and the unknown-address error
				// together.
				host.Tap("button " + (isSms ? Strings.Sms : Strings.Email));
				Assert.True(host.Pump(() => host.Platform.TopPage is AltLoginPage), host.Screen());

				host.Tap("button " + Strings.GetPassBy);
				Assert.True(toasted(host, isSms ? Strings.EnterYourPhone : Strings.EnterYourMail));
				host.Type("entry", isSms ? "+380000000000" : "nobody@forum.example");
				host.Tap("button " + Strings.GetPassBy);
				Assert.True(toasted(host, isSms ? "Unknown phone number" : "Unknown e-mail"));

				host.Type("entry", to);
				host.Tap("button " + Strings.GetPassBy);
				var sent = code(server, host, to);
				Assert.True(host.WaitFor("entry " + Strings.UserPassword), host.Screen());

				// Picks a wrong code that always differs from the one sent.
				host.Type("entry " + Strings.UserPassword, sent == "100000" ? "100001" : "100000");
				host.Tap("button " + Strings.Login);
				Assert.True(toasted(host, "Wrong code"));
				Assert.False(Settings.IsAutenticated);

				host.Type("entry " + Strings.UserPassword, sent);
				host.Tap("button " + Strings.Login);
				signedInAs(host, "user");
			}
		}

		[Fact]
		public void QrCode()
		{
			using (new ServerFixture())
			using (var host = openSignIn())
			{
				host.Tap("button QR");
				Assert.True(host.WaitFor("button Scan"), host.Screen());
				// A Google token is no QR code.
				host.Type("entry", "google-token-user");
				// A provider token entered where a QR code is scanned is refused as an unknown
				// user.
				host.Tap("button Scan");
				Assert.True(toasted(host, "Unknown user"));

				// After the refusal the QR button is shown again, so scanning can be retried.
				Assert.True(host.WaitFor("button QR"), host.Screen());
				host.Tap("button QR");
				Assert.True(host.WaitFor("button Scan"), host.Screen());
				host.Type("entry", "QR-USER-1");
				host.Tap("button Scan");
				signedInAs(host, "user");
			}
		}

		[Theory]
		[InlineData("Google", "google-token-user", "user")]
		[InlineData("Facebook", "facebook-token-admin", "admin")]
		public void GoogleOrFacebook(string provider, string token, string login)
		{
			using (new ServerFixture())
			using (var host = openSignIn())
			{
				host.Tap("button " + provider);
				Assert.True(host.WaitFor("button OK"), host.Screen());
				host.Type("entry", token);
				host.Tap("button OK");
				signedInAs(host, login);
			}
		}

		/// <summary>The page at the server's link, or at the recovery widget when it hands none, gives a known login a temporary password.</summary>
		[Theory]
		[InlineData("\"/recovery\"", "/recovery")]
		[InlineData("null", "/widget.aspx?id=LOGIN_REQUESTRECOVERPASSWORD&login=")]
		public void ForgotPasswordGivesATemporaryPassword(string link, string opened)
		{
			// The shipped data is changed so the recovery link is either a path or null; with null
			// the app opens the recovery widget with an empty login.
			using (var server = new ServerFixture(ServerFixture.ShippedData.Replace("\"/recovery\"", link)))
			using (var host = openSignIn())
			using (var browser = new HttpClient())
			{
				host.Tap("button " + Strings.ForgotPasswordQuestion);
				var page = new Uri(server.BaseUrl + opened);
				// Forms.OpenedUris records the URIs the app asked to open.
				Assert.True(host.Pump(() => Forms.OpenedUris.Contains(page), 5000));
				Assert.Contains("name=\"login\"", browser.GetStringAsync(page).Result);
				// Posts the page's form with the given login, as a browser would.
				Func<string, HttpResponseMessage> recover = login => browser.PostAsync(page, new FormUrlEncodedContent(new Dictionary<string, string> { ["login"] = login })).Result;
				Assert.Equal(HttpStatusCode.NotFound, recover("nobody").StatusCode);
				Assert.True(recover("user").IsSuccessStatusCode);

				// The server prints the temporary password as the last word of its line.
				var temporary = server.Output.Single(l => l.StartsWith("Temporary password for user: ")).Split(' ').Last();
				typePassword(host, "user", temporary);
				// Signing in with a temporary password sends a code to the account's phone and
				// prompts for it; the right code leads to ChangePasswordPage.
				var sent = code(server, host, "+380501112233");
				Assert.True(host.WaitFor("-- prompt:"), host.Screen());
				host.Answer(sent);
				Assert.True(host.Pump(() => host.Platform.TopPage is ChangePasswordPage), host.Screen());
			}
		}

		[Fact]
		public void ForgotPasswordWhereTheServerRefuses()
		{
			// With recovery disallowed in the data, the forgot-password button only toasts
			// PasswordRecoveryForbidden.
			using (new ServerFixture(ServerFixture.ShippedData.Replace("\"allowed\": true", "\"allowed\": false")))
			using (var host = openSignIn())
			{
				host.Tap("button " + Strings.ForgotPasswordQuestion);
				Assert.True(toasted(host, Strings.PasswordRecoveryForbidden));
			}
		}

		[Fact]
		public void ChangePasswordFromTheMenu()
		{
			using (var server = new ServerFixture())
			using (var host = openSignIn())
			{
				typePassword(host, "user", "pass123");
				signedInAs(host, "user");
				host.Tap("menu");
				host.Tap("button " + Strings.ChangePassword);
				Assert.True(host.Pump(() => host.Platform.TopPage is ChangePasswordPage), host.Screen());

				// An empty form is refused first, then a repeat that does not match the new
				// password.
				host.Tap("button " + Strings.Change);
				Assert.True(toasted(host, Strings.YouMustFillAllFields));

				host.Type("entry " + Strings.OldPassword, "pass123");
				host.Type("entry " + Strings.NewPassword, "newpass1");
				host.Type("entry " + Strings.Repeat, "newpass2");
				host.Tap("button " + Strings.Change);
				Assert.True(toasted(host, Strings.PasswordsDoNotMatch));

				host.Type("entry " + Strings.Repeat, "newpass1");
				host.Tap("button " + Strings.Change);
				Assert.True(toasted(host, Strings.PasswordChanged));
				signedInAs(host, "user");
				Assert.False(host.Platform.TopPage is ChangePasswordPage);
				// The server logs the change, which shows the request reached it.
				Assert.Contains("Password of user changed", server.Output);
				// The menu's push holds further pushes for a while: let it end with this app.
				Assert.True(host.Pump(() => host.IsSettled));
			}
		}

		[Fact]
		public void TemporaryPasswordThenANewOne()
		{
			// Without remembering, the second openSignIn asks for a password again instead of
			// signing in by itself.
			Settings.RememberMe = false;
			using (var server = new ServerFixture())
			{
				using (var host = openSignIn())
				{
					typePassword(host, "guard", "guard123");
					var first = code(server, host, "+380507778899");
					Assert.True(host.WaitFor("-- prompt:"), host.Screen());
					// A wrong code toasts TempPasswordIsIncorrect and leaves the user signed out.
					host.Answer(first == "100000" ? "100001" : "100000");
					Assert.True(toasted(host, Strings.TempPasswordIsIncorrect));
					Assert.False(Settings.IsAutenticated);

					// Tapping Login again sends a second code, read with nth = 2.
					host.Tap("button " + Strings.Login);
					var second = code(server, host, "+380507778899", 2);
					Assert.True(host.WaitFor("-- prompt:"), host.Screen());
					host.Answer(second);
					Assert.True(host.Pump(() => host.Platform.TopPage is ChangePasswordPage), host.Screen());
					// The right code already signs the user in, before the password is changed.
					Assert.True(Settings.IsAutenticated);

					host.Type("entry " + Strings.OldPassword, "guard123");
					host.Type("entry " + Strings.NewPassword, "guard456");
					host.Type("entry " + Strings.Repeat, "guard456");
					host.Tap("button " + Strings.Change);
					Assert.True(toasted(host, Strings.PasswordChanged));
				}

				// The new password is no temporary one: no code is asked for.
				using (var host = openSignIn())
				{
					typePassword(host, "guard", "guard456");
					signedInAs(host, "guard");
					// Exactly two codes were sent, both for the temporary password, so signing in
					// with the new one sent none.
					Assert.Equal(2, server.Output.Count(l => l.Contains(" sent to +380507778899: ")));
				}
			}
		}
	}
}
