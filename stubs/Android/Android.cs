// Stands in for the parts of Mono.Android that MainActivity uses: Activity and its attribute, Context,
// ConfigChanges, Bundle and Java.Lang.JavaSystem.Exit. The namespaces Android.Runtime, Android.Views and
// Android.Widget only have to exist for MainActivity's usings.
using System;

namespace Android.Content
{
	/// <summary>Android's Context: what an activity is to the platform.</summary>
	public class Context
	{
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenSize = 0x400,
	}
}

namespace Android.OS
{
	/// <summary>Saved instance state; a fresh start passes null.</summary>
	public class Bundle
	{
	}
}

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
	}

	/// <summary>
	/// Android's Activity. The launcher calls the Perform* methods in the order Android calls the
	/// lifecycle: create, start, resume; Finish destroys the activity.
	/// </summary>
	public class Activity : Content.Context
	{
		public bool IsFinishing { get; private set; }

		protected virtual void OnCreate(OS.Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnDestroy() { }
		public virtual void OnBackPressed() => Finish();

		public void Finish()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			OnDestroy();
		}

		public void PerformCreate(OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);
		public void PerformStart() => OnStart();
		public void PerformResume() => OnResume();
	}
}

namespace Android.Runtime
{
	internal static class Namespace { }
}

namespace Android.Views
{
	internal static class Namespace { }
}

namespace Android.Widget
{
	internal static class Namespace { }
}

namespace Java.Lang
{
	public static class JavaSystem
	{
		/// <summary>Ends the process: the main loop stops and the launcher exits with the code.</summary>
		public static void Exit(int code) => Android.OS.Looper.Main?.Quit(code);
	}
}
