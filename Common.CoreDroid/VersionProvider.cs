using Common.Core;
using Common.Core.Interfaces;
using Common.CoreDroid;

[assembly: Xamarin.Forms.Dependency(typeof(VersionProvider))]
namespace Common.CoreDroid
{
	/// <summary>
	/// The app's version name: the version of the assembly that holds the app's ApplicationBase.
	/// </summary>
	public class VersionProvider : IVersionProvider
	{
		public string VersionName => ApplicationBase.Current.GetType().Assembly.GetName().Version.ToString(3);
	}
}
