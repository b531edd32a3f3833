using Android.App;
using Common.Core.Interfaces;
using Common.CoreDroid;
using Xamarin.Forms;

[assembly: Dependency(typeof(ApplicationProvider))]
namespace Common.CoreDroid
{
	public class ApplicationProvider : IApplicationProvider
	{
		/// <summary>
		/// Finishes the activity, whose OnDestroy ends the process; ends it directly when no activity runs.
		/// </summary>
		public void Close()
		{
			if (Forms.Context is Activity activity)
				activity.Finish();
			else
				Java.Lang.JavaSystem.Exit(0);
		}
	}
}
