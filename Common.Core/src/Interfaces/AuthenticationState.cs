using Xamarin.Auth;

namespace Common.Core.Interfaces
{
    /// <summary>
    /// The OAuth flow in progress, so platform redirect handling can reach it.
    /// </summary>
    public static class AuthenticationState
    {
        public static OAuth2Authenticator Authenticator { get; set; }
    }
}
