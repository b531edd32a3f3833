using System;
using Acr.UserDialogs;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.View;
using Common.Core.ViewModel;
using Xamarin.Forms;
using Strings = Common.Core.Properties.Resources;

namespace ForumReg.Droid
{
	/// <summary>
	/// The signed-in user's page: a greeting, and a menu with what Common.Core offers a signed-in user.
	/// </summary>
	public class MainPage : BaseMasterDetailPage
	{
		public MainPage()
		{
			var app = ApplicationBase.Current;
			Master = new ContentPage
			{
				Title = app.AppName,
				Content = new StackLayout
				{
					Padding = 16,
					Children =
					{
						menuButton(Strings.ChangePassword, () => NavigateToPage(new ChangePasswordPage())),
						menuButton(Strings.LogUpload, () => { IsPresented = false; LogHelper.UploadLogActions(); }),
						menuButton(Strings.Exit, signOut),
					}
				}
			};
			Detail = new NavigationPage(new ContentPage
			{
				Title = app.AppName,
				Content = new Label
				{
					Text = $"{Strings.Welcome}, {Settings.UserLogin}",
					FontSize = 20,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.CenterAndExpand
				}
			})
			{ BarBackgroundColor = app.MainAppColor };
		}

		private static Button menuButton(string text, Action action)
		{
			var button = new Button { Text = text };
			button.Clicked += (sender, e) => action();
			return button;
		}

		/// <summary>
		/// Forgets the session and the saved account, so the welcome page does not sign in again by itself.
		/// </summary>
		private async void signOut()
		{
			if (!await UserDialogs.Instance.ConfirmAsync(Strings.ExitSure, Strings.Exit, Strings.Yes, Strings.No))
				return;
			Settings.Utility.Delete(Settings.UserLogin, Settings.ServerId);
			Settings.Ticket = null;
			Application.Current.MainPage = new NavigationPage(new WelcomeStartPage());
		}
	}
}
