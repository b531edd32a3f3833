// Stands in for Plugin.Share's clipboard: it keeps the text in memory.
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share.Abstractions
{
	public interface IShare
	{
		bool SupportsClipboard { get; }
		Task<bool> SetClipboardText(string text, string label = null);
	}
}

namespace Plugin.Share
{
	public static class CrossShare
	{
		public static IShare Current { get; } = new ShareImplementation();
	}

	public class ShareImplementation : IShare
	{
		/// <summary>Settable, so a machine without a clipboard can be played.</summary>
		public bool SupportsClipboard { get; set; } = true;

		/// <summary>The text last put on the clipboard.</summary>
		public string ClipboardText { get; private set; }

		public Task<bool> SetClipboardText(string text, string label = null)
		{
			if (!SupportsClipboard)
				return Task.FromResult(false);
			ClipboardText = text;
			return Task.FromResult(true);
		}
	}
}
