namespace Common.EUSign.View
{
	using Rg.Plugins.Popup.Extensions;
	using Rg.Plugins.Popup.Pages;
	using System;
	using System.Threading.Tasks;

	public partial class PasswordPopupPage : PopupPage
	{
		public event EventHandler<PasswordSetEventArgs> PasswordSet;

		public PasswordPopupPage()
		{
			InitializeComponent();

			// Tapping outside the popup counts as cancel.
			BackgroundClicked += onClose;
		}

		public PasswordPopupPage(bool showRemember) : this()
		{
			rememberSwitch.IsVisible = showRemember;
			rememberLabel.IsVisible = showRemember;
		}

		/// <summary>
		/// The back button also cancels and still raises PasswordSet, so the awaiting task
		/// completes. The popup is closed here, so the press is reported as handled.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			onPasswordSet();
			return true;
		}

		public void onOkTapped(object sender, EventArgs e)
		{
			onPasswordSet(true, passwordEntry.Text, rememberSwitch.IsToggled);
		}

		protected void onCancelTapped(object sender, EventArgs e)
		{
			onPasswordSet();
		}

		private void onClose(object sender, EventArgs e)
		{
			onPasswordSet();
		}

		/// <summary>
		/// The event is raised only after the popup is closed and a 500 ms pause, so the caller's
		/// next popup does not overlap this one.
		/// </summary>
		private async void onPasswordSet(bool isSet = false, string password = null, bool remember = false)
		{
			await Navigation.PopPopupAsync();

			await Task.Delay(500);

			PasswordSet?.Invoke(this, new PasswordSetEventArgs(isSet, password, remember));
		}
	}
}
