// Stands in for Android's launcher on a terminal: starts the app's launcher activity, prints the page on
// top whenever it settles after a change, and reads one command a line from stdin (piped scripts too).
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace AndroidHost
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			var host = AppHost.Start(args.Length > 0 ? Assembly.LoadFrom(Path.GetFullPath(args[0])) : null);
			host.Notice += Console.WriteLine;
			string shown = null;
			var printed = DateTime.MinValue;
			host.Looper.Stepping += () =>
			{
				if (host.Looper.LastActivity <= printed || !host.IsSettled)
					return;
				printed = DateTime.UtcNow;
				var screen = host.Screen();
				if (screen != shown)
					Console.Write(Environment.NewLine + (shown = screen) + Environment.NewLine + "> ");
			};
			// Each line waits until the screen it answers has been printed.
			void waitForScreen()
			{
				while (!host.IsSettled || printed < host.Looper.LastActivity)
					Thread.Sleep(20);
			}
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					waitForScreen();
					var command = line;
					host.Looper.Send(_ =>
					{
						var error = host.Do(command);
						if (error != null)
							Console.Write(error + Environment.NewLine + "> ");
					}, null);
				}
				waitForScreen();
				host.Looper.Send(_ => host.Do("quit"), null);
			}) { IsBackground = true }.Start();
			host.Looper.Loop();
			host.Dispose();
			return host.Looper.ExitCode;
		}
	}
}
