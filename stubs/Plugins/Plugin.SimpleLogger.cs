// Stands in for Plugin.SimpleLogger: a log kept in files in the "logs" folder of the app's data folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Plugin.SimpleLogger.Abstractions;
using Plugins;

namespace Plugin.SimpleLogger.Abstractions
{
	public interface ISimpleLogger
	{
		void Configure(string logFileName, int maxLogFilesCount, int maxLogFileSizeKb);
		void Info(string message);
		string GetAllLogContent();
		List<string> GetLogFiles();
	}
}

namespace Plugin.SimpleLogger
{
	public static class CrossSimpleLogger
	{
		public static ISimpleLogger Current { get; } = new FileLogger();
	}

	internal class FileLogger : ISimpleLogger
	{
		private readonly object _lock = new object();
		private string _name = "log";
		private int _maxFiles = 1;
		private int _maxSizeKb = 100;

		private static string folder
		{
			get
			{
				var dir = Path.Combine(Shared.DataFolder, "logs");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		/// <summary>File i of the log: 0 is the one written to, higher ones are older.</summary>
		private string fileName(int i) => i == 0 ? _name + ".log" : _name + "." + i + ".log";

		/// <summary>The log "name.log" keeps at most maxLogFilesCount files of maxLogFileSizeKb each; the oldest go first.</summary>
		public void Configure(string logFileName, int maxLogFilesCount, int maxLogFileSizeKb)
		{
			lock (_lock)
			{
				_name = logFileName;
				_maxFiles = System.Math.Max(1, maxLogFilesCount);
				_maxSizeKb = maxLogFileSizeKb;
				File.AppendAllText(Path.Combine(folder, fileName(0)), "");
			}
		}

		public void Info(string message)
		{
			lock (_lock)
			{
				var dir = folder;
				var current = Path.Combine(dir, fileName(0));
				if (File.Exists(current) && new FileInfo(current).Length >= _maxSizeKb * 1024L)
				{
					File.Delete(Path.Combine(dir, fileName(_maxFiles - 1)));
					for (var i = _maxFiles - 2; i >= 0; i--)
						if (File.Exists(Path.Combine(dir, fileName(i))))
							File.Move(Path.Combine(dir, fileName(i)), Path.Combine(dir, fileName(i + 1)));
				}
				File.AppendAllText(current, message + "\n");
			}
		}

		/// <summary>The files of the log, from the newest (the one written to) to the oldest.</summary>
		public List<string> GetLogFiles()
		{
			lock (_lock)
			{
				var dir = folder;
				return Enumerable.Range(0, _maxFiles).Select(fileName).Where(f => File.Exists(Path.Combine(dir, f))).ToList();
			}
		}

		/// <summary>The whole log, oldest line first.</summary>
		public string GetAllLogContent()
		{
			var dir = folder;
			var content = new StringBuilder();
			foreach (var file in Enumerable.Reverse(GetLogFiles()))
				content.Append(File.ReadAllText(Path.Combine(dir, file)));
			return content.ToString();
		}
	}
}
