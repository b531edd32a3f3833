// Stands in for Rg.Plugins.Popup: a PopupPage is a ContentPage pushed and popped on the modal stack.
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
	public class PopupPage : ContentPage
	{
		/// <summary>Raised by SendBackgroundClick, when the user taps outside the popup's content.</summary>
		public event EventHandler BackgroundClicked;

		public void SendBackgroundClick() => BackgroundClicked?.Invoke(this, EventArgs.Empty);
	}
}

namespace Rg.Plugins.Popup.Services
{
	public interface IPopupNavigation
	{
		Task PushAsync(PopupPage page, bool animate = true);
		Task PopAsync(bool animate = true);
	}

	public class PopupNavigation : IPopupNavigation
	{
		public static IPopupNavigation Instance { get; } = new PopupNavigation();

		public Task PushAsync(PopupPage page, bool animate = true) => Application.Current.MainPage.Navigation.PushModalAsync(page, animate);

		public Task PopAsync(bool animate = true) => Application.Current.MainPage.Navigation.PopModalAsync(animate);
	}
}

namespace Rg.Plugins.Popup.Extensions
{
	public static class NavigationExtension
	{
		public static Task PopPopupAsync(this INavigation navigation, bool animate = true) => Services.PopupNavigation.Instance.PopAsync(animate);
	}
}
