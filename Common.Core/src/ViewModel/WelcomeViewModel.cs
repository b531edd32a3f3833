/*
 * The welcome screen's view model, registered with DependencyService. It sets the title and joins
 * the two greeting lines with a newline.
 */
using Common.Core.ViewModel;
using Xamarin.Forms;

[assembly: Dependency(typeof(WelcomeViewModel))]

namespace Common.Core.ViewModel
{
	public class WelcomeViewModel : AuthenticationViewModel
	{
		public WelcomeViewModel()
		{
			Title = Properties.Resources.Welcome;
		}

		public virtual string FirstLabelText => $"{Properties.Resources.FirstGreetingsLine}\n{Properties.Resources.SecondGreetingsLine}";
	}
}
