/*
 * Drives the Android host through the sign-in page's Properties tab to add, edit, switch, delete
 * and scan server addresses, all against two local server fixtures. It then signs in through the
 * scanned address and starts a fresh host to check which addresses were kept. Rows and buttons are
 * found by text on the dumped screen and tapped by the id in their bracket prefix. Each host is
 * started anew, so the second pass reads only what the settings stored.
 */
using System;
using System.Linq;
using AndroidHost;
using Common.Core.Helpers;
using Common.Core.View;
using ForumReg.Droid;
using Plugin.Settings;
using Xunit;
using Strings = Common.Core.Properties.Resources;

namespace ForumReg.Tests
{
	/// <summary>
	/// The server addresses on the sign-in page's Properties tab, as a user keeps them.
	/// </summary>
	[Collection("App")]
	public class ConnectionsTests
	{
		/// <summary>
		/// Each call starts its own host, so the list it shows comes from saved settings and not
		/// from an earlier host's memory.
		/// </summary>
		private static AppHost openConnections()
		{
			var host = AppHost.Start();
			Assert.True(host.WaitFor("button " + Strings.Login), host.Screen());
			host.Tap("button " + Strings.Login);
			// The Login tap opens the sign-in page, and the host is pumped until the top page sits
			// inside an AuthenticationPage.
			Assert.True(host.Pump(() => host.Platform.TopPage?.Parent is AuthenticationPage), host.Screen());
			Assert.Null(host.Do("tab 2"));
			Assert.True(host.WaitFor("button " + Strings.AddConnection), host.Screen());
			return host;
		}

		/// <summary>The screen line of the row ("row") or of its button ("button Delete"…) that shows the address.</summary>
		private static string line(AppHost host, string url, string what)
		{
			// The lookup needs a line that is exactly the address after trimming; a missing
			// address fails here with the whole screen dumped.
			var lines = host.Screen().Split(Environment.NewLine).Select(l => l.Trim()).ToList();
			var at = lines.IndexOf(url);
			Assert.True(at >= 0, string.Join("\n", lines));
			// A row is printed above its contents, so the row is the last "] row" line before the
			// address. Its buttons come after it, so a button is the first matching line from the
			// address on.
			return what == "row" ? lines.Take(at).Last(l => l.Contains("] row")) : lines.Skip(at).First(l => l.Contains("] " + what));
		}

		internal static void tap(AppHost host, string url, string what)
		{
			var target = line(host, url, what);
			// For example, "[12] button Delete" gives "12", the text between the first character
			// and the first ']'.
			Assert.Null(host.Do("tap " + target.Substring(1, target.IndexOf(']') - 1)));
		}

		private static void answer(AppHost host, string text, string shown)
		{
			// The answer is typed only once a prompt is up, and the step waits until the answered
			// text is on screen.
			Assert.True(host.WaitFor("-- prompt:"), host.Screen());
			host.Answer(text);
			Assert.True(host.WaitFor(shown), host.Screen());
		}

		[Fact]
		public void AddEditMakeCurrentDeleteScanAndKeep()
		{
			// Saved addresses and the remember flag are cleared so the list starts from the
			// default address alone, whatever earlier tests stored.
			Settings.Urls = null;
			Settings.RememberMe = false;
			// The second server's data has the login "other", so signing in as "other" succeeds
			// only against the scanned address.
			using (var second = new ServerFixture(ServerFixture.ShippedData.Replace("\"login\": \"user\"", "\"login\": \"other\"")))
			using (var server = new ServerFixture())
			{
				string first = App.DefaultServerUrl, other = "http://example.test/a.asmx", edited = "http://example.test/b.asmx", scanned = second.ServiceUrl;
				using (var host = openConnections())
				{
					host.Tap("button " + Strings.AddConnection);
					answer(host, server.ServiceUrl, server.ServiceUrl);
					host.Tap("button " + Strings.AddConnection);
					answer(host, other, other);
					tap(host, other, "button " + Strings.Edit);
					answer(host, edited, edited);
					Assert.DoesNotContain(other, host.Screen());

					// The first one, and the current one, cannot be deleted.
					Assert.EndsWith("(disabled)", line(host, first, "button " + Strings.Delete));
					Assert.EndsWith("(disabled)", line(host, server.ServiceUrl, "button " + Strings.Delete));
					// Tapping a row makes its address current (Settings.Url), and the current
					// row's Delete is then disabled.
					tap(host, edited, "row");
					Assert.Equal(edited, Settings.Url);
					Assert.EndsWith("(disabled)", line(host, edited, "button " + Strings.Delete));
					tap(host, server.ServiceUrl, "row");
					Assert.Equal(server.ServiceUrl, Settings.Url);
					// The edited address can be deleted only after the current address moves away
					// from it.
					tap(host, edited, "button " + Strings.Delete);
					Assert.True(host.Pump(() => !host.Screen().Contains(edited)), host.Screen());

					// The scan page is fed through its entry instead of a camera. After Scan, the
					// flow returns to the sign-in page, where the scanned address must appear.
					tap(host, first, "button " + Strings.ScanQR);
					Assert.True(host.WaitFor("button Scan"), host.Screen());
					host.Type("entry", scanned);
					host.Tap("button Scan");
					Assert.True(host.Pump(() => host.Platform.TopPage?.Parent is AuthenticationPage), host.Screen());
					Assert.True(host.WaitFor(scanned), host.Screen());

					// The scanned address is the one the row signs in to.
					tap(host, scanned, "row");
					// Tab 1 holds the login form. The welcome line proves that the sign-in went to
					// the scanned server.
					Assert.Null(host.Do("tab 1"));
					host.Type("entry " + Strings.UserLogin, "other");
					host.Type("entry " + Strings.UserPassword, "pass123");
					host.Tap("button " + Strings.Login);
					Assert.True(host.WaitFor($"{Strings.Welcome}, other"), host.Screen());
					Assert.Empty(host.Looper.Crashes);
				}

				// The addresses are persisted under the "Urls" key once the first host is
				// disposed.
				Assert.Contains(scanned, CrossSettings.Current.GetValueOrDefault("Urls", null));
				using (var host = openConnections())
				{
					Assert.Contains(server.ServiceUrl, host.Screen());
					Assert.Contains(scanned, host.Screen());
					Assert.DoesNotContain(edited, host.Screen());
					// The scanned address is still current after the restart, so its Delete stays
					// disabled.
					Assert.EndsWith("(disabled)", line(host, scanned, "button " + Strings.Delete));
				}
			}
		}
	}
}
