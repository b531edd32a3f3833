/*
 * Hands out one of two shared HttpClient instances, built once when the class is first used: a
 * 100-second timeout by default and 600 seconds for long requests.
 */
using System.Net.Http;        
using ModernHttpClient;
using Xamarin.Forms;


namespace Common.Core.Helpers
{
    public class HttpClientHelper
    {
        private static readonly HttpClient _httpClient = getHttpClient(100);
        private static readonly HttpClient _httpClientLongRequest = getHttpClient(600);

        public static HttpClient GetHttpClient(bool longRequest = false)
        {
            if (!longRequest)
                return _httpClient;
            return _httpClientLongRequest;
        }

        private static HttpClient getHttpClient(int timeout = 100)
        {
            // ApplicationBase.Current is read during static initialization, so it must be set
            // before the first call; the native handler is used only on Android and iOS when
            // UseNativeHttpClient is set.
            return (ApplicationBase.Current.UseNativeHttpClient && (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "iOS"))
                ? new HttpClient(new NativeMessageHandler() { Timeout = System.TimeSpan.FromSeconds(timeout) }) { Timeout = System.TimeSpan.FromSeconds(timeout) }
                : new HttpClient() { Timeout = System.TimeSpan.FromSeconds(timeout) };
        }
    }
}
