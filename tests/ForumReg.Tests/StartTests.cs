/*
 * Starts the app against a ServerFixture, checks the welcome page is on top with Login as its
 * first listed control and the greeting shown, then taps Login and waits for the sign-in page
 * inside AuthenticationPage with no crash on the loop.
 */
using AndroidHost;
using Common.Core.View;
using Xunit;
using Strings = Common.Core.Properties.Resources;

namespace ForumReg.Tests
{
	[Collection("App")]
	public class StartTests
	{
		[Fact]
		public void StartShowsTheWelcomePageAndLoginOpensSignIn()
		{
			using (new ServerFixture())
			using (var host = AppHost.Start())
			{
				Assert.True(host.WaitFor("[1] button " + Strings.Login), host.Screen());
				Assert.Contains(Strings.FirstGreetingsLine, host.Screen());
				Assert.IsType<WelcomeStartPage>(host.Platform.TopPage);

				host.Tap(Strings.Login);

				Assert.True(host.Pump(() => host.Platform.TopPage?.Parent is AuthenticationPage), host.Screen());
				Assert.Empty(host.Looper.Crashes);
			}
		}
	}
}
