// Stands in for Xamarin.Auth's OAuth2 sign-in: the provider's web page is replaced by a page where the
// user pastes the access token the provider gave; Completed then carries it as "access_token".
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Auth
{
	/// <summary>The signed-in account (the callers never name this type).</summary>
	public class AuthAccount
	{
		public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
	}

	public class AuthenticatorCompletedEventArgs : EventArgs
	{
		public AuthenticatorCompletedEventArgs(AuthAccount account) => Account = account;

		/// <summary>Null when the user cancelled.</summary>
		public AuthAccount Account { get; }
	}

	public class AuthenticatorErrorEventArgs : EventArgs
	{
		public AuthenticatorErrorEventArgs(string message) => Message = message;

		public string Message { get; }
	}

	public class OAuth2Authenticator
	{
		public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl,
			Uri accessTokenUrl, Func<IDictionary<string, string>, Task<string>> getUsernameAsync = null, bool isUsingNativeUI = false)
			: this(clientId, scope, authorizeUrl, redirectUrl)
		{
		}

		public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl)
		{
			AuthorizeUrl = authorizeUrl;
		}

		public Uri AuthorizeUrl { get; }
		public bool AllowCancel { get; set; } = true;

		public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
		public event EventHandler<AuthenticatorErrorEventArgs> Error;

		internal void OnSucceeded(string accessToken)
		{
			var account = new AuthAccount();
			account.Properties["access_token"] = accessToken;
			Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
		}

		internal void OnCancelled() => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));

		internal void OnError(string message) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
	}
}

namespace Xamarin.Auth.Presenters
{
	public class OAuthLoginPresenter
	{
		/// <summary>Pushes a modal page with an Entry for the access token, OK and (when allowed) Cancel.</summary>
		public void Login(OAuth2Authenticator authenticator)
		{
			var token = new Entry { Placeholder = "Access token" };
			var ok = new Button { Text = "OK" };
			var layout = new StackLayout { Children = { new Label { Text = "Sign in at " + authenticator.AuthorizeUrl + " and paste the access token" }, token, ok } };
			var page = new ContentPage { Title = "Sign in", Content = layout };
			var navigation = Application.Current.MainPage.Navigation;
			ok.Clicked += async (s, e) =>
			{
				if (string.IsNullOrWhiteSpace(token.Text))
				{
					authenticator.OnError("No access token");
					return;
				}
				await navigation.PopModalAsync();
				authenticator.OnSucceeded(token.Text.Trim());
			};
			if (authenticator.AllowCancel)
			{
				var cancel = new Button { Text = "Cancel" };
				cancel.Clicked += async (s, e) =>
				{
					await navigation.PopModalAsync();
					authenticator.OnCancelled();
				};
				layout.Children.Add(cancel);
			}
			navigation.PushModalAsync(page);
		}
	}
}
