/*
 * Fetches tracking parameters for a device by its MAC address and posts location points to a URL
 * the caller supplies.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Core.Model;

namespace Common.Core.Repository
{
    public static class LocationRepository
    {

        public static Task<LocationTrackingParameters> GetTrackingParameters(string macAddress)
        {
            return WebServiceHelper.Execute<LocationTrackingParameters>("GPS.LOGINDEVICE", new { MACADDRESS = macAddress });
        }

        public static Task TrackLocation(int trackingId, double latitude, double longitude, string url)
        {
            // The point is wrapped as a one-item list of [latitude, longitude] arrays and posted
            // to the given url, not to a named operation.
            return WebServiceHelper.Post(url, new { TRACKID = trackingId, LOCLIST = new List<double[]> { new[] { latitude, longitude } } });
        }
    }
}
