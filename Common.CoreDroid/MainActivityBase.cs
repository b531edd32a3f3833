using Android.OS;
using Common.Core;
using Common.Core.Helpers;
using Xamarin.Forms.Platform.Android;

namespace Common.CoreDroid
{
	/// <summary>
	/// The app's activity: starts Xamarin.Forms, the log and the application that the app creates.
	/// </summary>
	public abstract class MainActivityBase : FormsAppCompatActivity
	{
		public abstract ApplicationBase CreateApplication();

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// The plug-ins need no start of their own here; Forms.Init readies DependencyService for
			// the [assembly: Dependency] classes beside this one.
			Xamarin.Forms.Forms.Init(this, savedInstanceState);
			LogHelper.Init();

			LoadApplication(CreateApplication());
		}
	}
}
