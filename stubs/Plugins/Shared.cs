// Shared by the plug-in stand-ins: the app's data folder and the page on top of the screen.
using System;
using System.IO;
using Xamarin.Forms;

namespace Plugins
{
	public static class Shared
	{
		/// <summary>APP_DATA_DIR when set, else LocalApplicationData/ForumReg; created when missing.</summary>
		public static string DataFolder
		{
			get
			{
				var dir = Environment.GetEnvironmentVariable("APP_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ForumReg");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		/// <summary>The modal stack's top, else the NavigationPage's current page, else MainPage.</summary>
		public static Page TopPage
		{
			get
			{
				var page = Application.Current?.MainPage;
				var modals = page?.Navigation.ModalStack;
				if (modals != null && modals.Count > 0)
					page = modals[modals.Count - 1];
				return page is NavigationPage navigationPage ? navigationPage.CurrentPage : page;
			}
		}

		public static INavigation Navigation => Application.Current.MainPage.Navigation;

		/// <summary>Asks the user for the path of a file on this machine; null when cancelled or absent.</summary>
		public static async System.Threading.Tasks.Task<string> AskForFile(string title)
		{
			var path = await TopPage.DisplayPromptAsync(title, "Path of a file on this machine");
			return !string.IsNullOrWhiteSpace(path) && File.Exists(path.Trim()) ? Path.GetFullPath(path.Trim()) : null;
		}
	}
}
