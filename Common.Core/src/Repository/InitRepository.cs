/*
 * Sends the INIT request and returns the service's InitResult. The request reports the
 * application's system module, current object, app id, version name from IVersionProvider and the
 * runtime platform.
 */
using System.Threading.Tasks;
using Common.Core.Interfaces;
using Common.Core.Model;
using Xamarin.Forms;

namespace Common.Core.Repository
{
    public static class InitRepository
    {
        public static Task<InitResult> Init()
        {
            // A runtime platform of "UWP" is reported as "Windows". Every other platform string is
            // sent unchanged.
            return WebServiceHelper.Execute<InitResult>("INIT",
                 new
                 {
                     SYSMODULE = ApplicationBase.Current.SystemModule,
                     SYSOBJECT = ApplicationBase.Current.CurrentObject,
                     VERSION = DependencyService.Get<IVersionProvider>().VersionName,
                     APP_ID = ApplicationBase.Current.AppId,
                     PLATFORM = Device.RuntimePlatform == "UWP" ? "Windows" : Device.RuntimePlatform,
                 });
        }
    }
}
