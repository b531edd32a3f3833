/*
 * Android launcher activity that gives its base class the shared App, sets the toolbar layout
 * before base setup runs, and ends the process on destroy.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Plugin.Settings;
using Common.Core;
using Common.CoreDroid;
using Xamarin.Forms.Platform.Android;

namespace ForumReg.Droid
{
	[Activity(Label = "@string/app_name", Icon = "@drawable/icon", Theme = "@style/ForumReg", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : MainActivityBase
	{
        public override ApplicationBase CreateApplication()
        {
            return new App();
        }
        protected override void OnCreate(Bundle savedInstanceState)
		{
            // Assigned before base.OnCreate so the toolbar layout is already set when the base
            // setup runs.
            FormsAppCompatActivity.ToolbarResource = ForumReg.Droid.Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);
        }
        protected override void OnDestroy()
        {
            // Terminates the whole process with exit code 0 whenever this activity is destroyed.
            Java.Lang.JavaSystem.Exit(0);
            base.OnDestroy();
        }
    }
}
