using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.Model;
using Common.CoreDroid;
using Xamarin.Forms;

[assembly: Dependency(typeof(UpdateProvider))]
namespace Common.CoreDroid
{
	/// <summary>
	/// Updates through the address that INIT's ADDITIONAL gives under LINK: the store page of a
	/// required version, or the package of an available one.
	/// </summary>
	public class UpdateProvider : IUpdateProvider
	{
		public Task<NewVersionType> InstallNewVersion(InitResult initResult)
		{
			var link = getLink(initResult) ?? "market://details?id=" + ApplicationBase.Current.AppId;
			Device.OpenUri(new Uri(link));
			return Task.FromResult(NewVersionType.Store);
		}

		/// <summary>
		/// Downloads the package into the temp folder and hands it to the installer (opens it).
		/// </summary>
		public async Task UpdateApp(InitResult initResult, string message)
		{
			var link = getLink(initResult);
			if (link == null)
				return;

			UserDialogs.Instance.Toast(message);
			var folder = await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();
			var path = await FileDownloader.DownloadFile(folder, "update.apk", link, true);
			if (path != null)
				Device.OpenUri(new Uri(path));
		}

		private static string getLink(InitResult initResult)
		{
			return initResult.Additional != null && initResult.Additional.TryGetValue("LINK", out var link) && !string.IsNullOrEmpty(link) ? link : null;
		}
	}
}
