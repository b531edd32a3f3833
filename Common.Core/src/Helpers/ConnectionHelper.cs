using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core.Properties;
using Common.EUSign;

namespace Common.Core.Helpers
{
    public static class ConnectionHelper
    {
        /// <summary>
        /// Returns the address when the service there answers, or an empty string after a toast.
        /// </summary>
        public static async Task<string> CheckConnection(string url)
        {
            try
            {
                if (!string.IsNullOrEmpty(url))
                {
                    await HttpClientHelper.GetHttpClient().GetAsync(url);
                    return url;
                }
            }
            catch (Exception ex)
            {
                ApplicationBase.TrackException(ex);
            }
            UserDialogs.Instance.Toast(Resources.UnableConnectToServer);
            return string.Empty;
        }

        /// <summary>
        /// Opens the secure connection saved for the address and returns the local address that
        /// leads through it to the service; empty when there is none or it fails.
        /// </summary>
        public static async Task<string> EstablishSecureConnection(string url)
        {
            var urls = Settings.Urls;
            var connection = Settings.FindSecureConnection(urls, url);
            if (connection == null)
                return string.Empty;

            var result = connection.UseHardwareKey && connection.HardwareKey != null
                ? await SignatureManager.SecurityConnect(connection.HardwareKey, connection.CertificationCenter, connection.Title, connection.GatewayAddress, connection.GatewayPort, null)
                : await SignatureManager.SecurityConnect(connection.FileKeyName, connection.CertificationCenter, connection.Title, connection.GatewayAddress, connection.GatewayPort, null);
            if (!result.Success)
            {
                UserDialogs.Instance.Toast(result.Error);
                return string.Empty;
            }

            connection.LocalPort = result.LocalPort;
            connection.FullWebServiceUrl = LocalServiceUrl(connection.WebServiceUrl, result.LocalPort);
            Settings.Urls = urls;
            Settings.Url = connection.FullWebServiceUrl;
            return connection.FullWebServiceUrl;
        }

        /// <summary>
        /// The service's address through the secure connection's local port on this machine.
        /// </summary>
        internal static string LocalServiceUrl(string webServiceUrl, int localPort)
        {
            return new UriBuilder(webServiceUrl) { Scheme = "http", Host = "127.0.0.1", Port = localPort }.Uri.ToString();
        }
    }
}
