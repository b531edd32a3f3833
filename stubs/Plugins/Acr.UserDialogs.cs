// Stands in for Acr.UserDialogs: alerts, confirms and action sheets go through the top page's
// DisplayAlert/DisplayActionSheet; toasts, errors and progress texts are raised on UserDialogs.Shown;
// CancelProgress presses the open progress dialog's Cancel.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugins;

namespace Acr.UserDialogs
{
	public static class UserDialogs
	{
		public static IUserDialogs Instance { get; } = new UserDialogsImplementation();

		/// <summary>Raised with each toast, error and progress text.</summary>
		public static event Action<string> Shown;

		/// <summary>The last texts shown (at most 100).</summary>
		public static List<string> Messages { get; } = new List<string>();

		/// <summary>The open progress dialog's Cancel, when it offers one.</summary>
		internal static Action OpenCancel;

		/// <summary>Presses Cancel on the open progress dialog: it closes and runs OnCancel. Nothing when none is open.</summary>
		public static void CancelProgress() => OpenCancel?.Invoke();

		internal static void Show(string text)
		{
			lock (Messages)
			{
				Messages.Add(text);
				if (Messages.Count > 100)
					Messages.RemoveAt(0);
			}
			Shown?.Invoke(text);
		}
	}

	public interface IUserDialogs
	{
		void Toast(string message);
		void Alert(string message);
		Task AlertAsync(string message);
		void ShowError(string message);
		Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
		Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
		IProgressDialog Progress(ProgressDialogConfig config);
	}

	public interface IProgressDialog
	{
		int PercentComplete { get; set; }
		void Show();
		void Hide();
	}

	public class ProgressDialogConfig
	{
		public bool IsDeterministic { get; set; }
		public string Title { get; set; }
		public string CancelText { get; set; }
		public Action OnCancel { get; set; }
	}

	public class UserDialogsImplementation : IUserDialogs
	{
		public void Toast(string message) => UserDialogs.Show(message);

		public void ShowError(string message) => UserDialogs.Show(message);

		public void Alert(string message) => AlertAsync(message);

		public Task AlertAsync(string message) => Shared.TopPage.DisplayAlert(null, message, "OK");

		public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
			=> Shared.TopPage.DisplayAlert(title, message, okText ?? "OK", cancelText ?? "Cancel");

		public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
			=> Shared.TopPage.DisplayActionSheet(title, cancel, destructive, buttons);

		public IProgressDialog Progress(ProgressDialogConfig config)
		{
			var dialog = new ProgressDialog(config);
			dialog.Show();
			return dialog;
		}

		private class ProgressDialog : IProgressDialog
		{
			private readonly ProgressDialogConfig _config;
			private int _percentComplete;
			private bool _isShown;
			private Action _cancel;

			public ProgressDialog(ProgressDialogConfig config) => _config = config;

			public int PercentComplete
			{
				get => _percentComplete;
				set
				{
					if (_percentComplete == value)
						return;
					_percentComplete = value;
					if (_isShown)
						UserDialogs.Show(_config.Title + " " + value + "%");
				}
			}

			public void Show()
			{
				_isShown = true;
				UserDialogs.OpenCancel = _config.OnCancel == null ? null : _cancel ??= () => { Hide(); _config.OnCancel(); };
				UserDialogs.Show(_config.IsDeterministic ? _config.Title + " " + _percentComplete + "%" : _config.Title);
			}

			public void Hide()
			{
				_isShown = false;
				if (UserDialogs.OpenCancel == _cancel)
					UserDialogs.OpenCancel = null;
			}
		}
	}
}
