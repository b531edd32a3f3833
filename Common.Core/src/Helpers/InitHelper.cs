/*
 * Runs the repository start-up check and reacts to its status. Ok or a null result does nothing,
 * and UpdateAvailable hands off to the update provider and lets the app continue. NoModule,
 * ErrorSubject and NewVersion show an alert and then close the application.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core.Interfaces;
using Common.Core.Model;
using Common.Core.Repository;
using Xamarin.Forms;
using Common.Core.Properties;

namespace Common.Core.Helpers
{
    public static class InitHelper
    {
        public static async Task Init()
        {
            var initResult = await InitRepository.Init();
            if (initResult == null || initResult.Status == ApplicationMode.Ok)
                return;

            string message;
            switch (initResult.Status)
            {
                case ApplicationMode.NoModule:
                    message = $"{Resources.NoModule} \"{ApplicationBase.Current.SystemModule}\"";
                    break;
                case ApplicationMode.ErrorSubject:
                    message = $"{Resources.TheApplicationCanBeRunOnlyAtSubject} \"{ApplicationBase.Current.CurrentObject}\"";
                    break;
                case ApplicationMode.NewVersion:
                    var updateProvider = DependencyService.Get<IUpdateProvider>();
                    // With global version checks ignored or no update provider registered, a new
                    // version is let through without the alert or closing.
                    if (ApplicationBase.Current.IgnoreGlobalVersionCheck || updateProvider == null)
                        return;
                    var newVersion = await updateProvider.InstallNewVersion(initResult);
                    // Store installs name the platform's store, for example the Play Market
                    // resource on Android; any other install type asks the user to use the new
                    // version.
                    message = newVersion == NewVersionType.Store 
                        ? $"{Resources.InstallNewVersionOfApplicationFrom} {getStoreName()}" 
                        : $"{Resources.UseNewVersionOfApplication}";
                    break;
                case ApplicationMode.UpdateAvailable:
                    var udp = DependencyService.Get<IUpdateProvider>();
                    if (udp != null)
                        await udp.UpdateApp(initResult, Resources.DownloadingUpdates);
                    return;
                default:
                    return;
            }
            // Awaiting the alert means the app closes only after the user dismisses it.
            await UserDialogs.Instance.AlertAsync(message);
            DependencyService.Get<IApplicationProvider>().Close();
        }

        private static string getStoreName()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return Resources.PlayMarket;
                case Device.iOS:
                    return Resources.AppStore;

                default:
                    return Resources.WindowsStore;
            }
        }
    }
}
