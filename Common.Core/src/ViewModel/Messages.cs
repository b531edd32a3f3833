/*
 * Declares a flat set of public string constants, each value spelled exactly as its member name.
 */
namespace Common.Core.ViewModel
{
    /// <summary>
    /// Because the members are const, their values are compiled into every assembly that uses them.
    /// Changing a value therefore needs those assemblies rebuilt, and distinct constants such as
    /// IncomingPayloadReceived and IncomingPayloadReceivedInternal stay separate keys.
    /// </summary>
    public class Messages
    {
        public const string IncomingPayloadReceived = "IncomingPayloadReceived";
        public const string RegisteredForRemoteNotifications = "RegisteredForRemoteNotifications";
        public const string NetworkExceptionOccurred = "NetworkExceptionOccurred";
        public const string NetworkReachableChanged = "NetworkReachableChanged";
        public const string IncomingPayloadReceivedInternal = "IncomingPayloadReceivedInternal";
        public const string IncomingUrl = "IncomingUrl";
        public const string AuthenticationComplete = "AuthenticationComplete";
        public const string AuthenticatedByTempPass = "AuthenticatedByTempPass";
        public const string UserLogout = "UserLogout";
        public const string NeedChangePassword = "NeedChangePassword";
        public const string LanguageChanged = "LanguageChanged";
        public const string OpenBrowserHtml = "OpenBrowserHtml";
        public const string OpenBrowserUri = "OpenBrowserUri";
        public const string OpenWidget = "OpenWidget";
        /// <summary>
        /// Its value is spelled Occured, unlike NetworkExceptionOccurred, so matching code must use
        /// this exact text.
        /// </summary>
        public const string WebServiceExceptionOccured = "WebServiceExceptionOccured";
        public const string UrlAdded = "UrlAdded";
        public const string UrlEdit = "UrlEdit";
        public const string UrlDelete = "UrlDelete";
        public const string UrlChanged = "UrlChanged";
        public const string ScanBarcode = "ScanBarcode";
        public const string NavigationPageChanged = "NavigationPageChanged";
        public const string AddSecureConnection = "AddSecureConnection";
        public const string EditSecureConnection = "EditSecureConnection";
        public const string LocationTrackingParametersReceived = "LocationTrackingParametersReceived";
    }
}
