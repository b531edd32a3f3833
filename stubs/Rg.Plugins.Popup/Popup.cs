// Stands in for Rg.Plugins.Popup: a PopupPage is a ContentPage pushed and popped on the modal stack.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
	public class PopupPage : ContentPage
	{
		/// <summary>Raised by SendBackgroundClick, when the user taps outside the popup's content.</summary>
		public event EventHandler BackgroundClicked;

		public void SendBackgroundClick() => BackgroundClicked?.Invoke(this, EventArgs.Empty);

		/// <summary>Back closes the popup, unless an override closed it already.</summary>
		protected override bool OnBackButtonPressed()
		{
			if (PopupNavigation.Stack.Contains(this))
				PopupNavigation.Instance.PopAsync();
			return true;
		}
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
		internal static readonly List<PopupPage> Stack = new List<PopupPage>();

		public static IPopupNavigation Instance { get; } = new PopupNavigation();

		public Task PushAsync(PopupPage page, bool animate = true)
		{
			Stack.Add(page);
			return Application.Current.MainPage.Navigation.PushModalAsync(page, animate);
		}

		/// <summary>Pops the last popup pushed (it is on top of the modal stack).</summary>
		public Task PopAsync(bool animate = true)
		{
			if (Stack.Count == 0)
				return Task.CompletedTask;
			Stack.RemoveAt(Stack.Count - 1);
			return Application.Current.MainPage.Navigation.PopModalAsync(animate);
		}
	}
}

namespace Rg.Plugins.Popup.Extensions
{
	public static class NavigationExtension
	{
		public static Task PopPopupAsync(this INavigation navigation, bool animate = true) => PopupNavigation.Instance.PopAsync(animate);
	}
}
