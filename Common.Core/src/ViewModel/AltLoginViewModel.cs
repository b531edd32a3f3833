/*
 * A two-step sign-in. Send asks the server for a temporary code by phone or e-mail and keeps the
 * ticket it returns. SignIn then checks the entered code against that ticket and, on success,
 * stores the new session and broadcasts AuthenticatedByTempPass through MessagingCenter. IsSms
 * switches the title, prompt, keyboard and button text together. Both commands make their server
 * call inside a Busy scope, and their can-execute reads IsNotBusy.
 */
using System.Collections.Generic;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.Repository;
using Xamarin.Forms;
using Resources = Common.Core.Properties.Resources;

namespace Common.Core.ViewModel
{
	/// <summary>
	/// Sign-in by a code sent by SMS (IsSms) or by e-mail.
	/// </summary>
	public class AltLoginViewModel : BaseViewModel
	{
		private bool _isSms;
		private string _id;
		private string _message;
		private string _password;
		private bool _isSent;
		/// <summary>
		/// Set only by a successful send. CheckTempPass hands it back with the code, and it stays
		/// null until a send succeeds.
		/// </summary>
		private string _ticket;
		private Command _send;
		private Command _signIn;

		public bool IsSms
		{
			get { return _isSms; }
			set
			{
				// The prompt, keyboard and button text are derived from IsSms, so each gets its
				// own change notification. Title is assigned directly, e.g. SignInBy followed by
				// Sms.
				SetPropertyChanged(ref _isSms, value);
				Title = $"{Resources.SignInBy} {(value ? Resources.Sms : Resources.Email)}";
				SetPropertyChanged(nameof(IdPlaceholder));
				SetPropertyChanged(nameof(IdKeyboard));
				SetPropertyChanged(nameof(SendText));
			}
		}

		public string Id
		{
			get { return _id; }
			set { SetPropertyChanged(ref _id, value); }
		}

		public string IdPlaceholder => IsSms ? Resources.EnterYourPhone : Resources.EnterYourMail;

		public Keyboard IdKeyboard => IsSms ? Keyboard.Telephone : Keyboard.Email;

		public string SendText => $"{Resources.GetPassBy} {(IsSms ? Resources.Sms : Resources.Email)}";

		public string Message
		{
			get { return _message; }
			set { SetPropertyChanged(ref _message, value); }
		}

		public string Password
		{
			get { return _password; }
			set { SetPropertyChanged(ref _password, value); }
		}

		public bool IsSent
		{
			get { return _isSent; }
			set { SetPropertyChanged(ref _isSent, value); }
		}

		public Color ButtonColor => ApplicationBase.Current.MainAppColor;

		/// <summary>
		/// Created on first read and reused after that, so bindings always see the same command
		/// instance.
		/// </summary>
		public Command Send => _send ?? (_send = new Command(SendTempPass, () => IsNotBusy));

		public Command SignIn => _signIn ?? (_signIn = new Command(CheckTempPass, () => IsNotBusy));

		/// <summary>
		/// Asks the server to send a code to the phone or e-mail in Id.
		/// </summary>
		public async void SendTempPass()
		{
			// The toast shows the prompt itself, telling the user what to enter.
			if (string.IsNullOrWhiteSpace(Id))
			{
				ApplicationBase.Current.ShowToast(IdPlaceholder);
				return;
			}

			Dictionary<string, object> result;
			using (new Busy(this))
			{
				// The Id is trimmed, and the channel goes as its AuthenticationType number: 1 for
				// SMS, 2 for e-mail.
				result = await AltLoginRepository.LoginAlternative(Id.Trim(),
					(int)(IsSms ? AuthenticationType.Sms : AuthenticationType.Email));
			}
			// A null result ends the attempt quietly, with no toast and IsSent unchanged.
			if (result == null)
				return;

			string message = LoginHelper.GetString(result, "MESSAGE");
			if (!LoginHelper.IsSuccess(result))
			{
				ApplicationBase.Current.ShowToast(message ?? Resources.CannotLogin);
				return;
			}

			// Only a successful send replaces the ticket; a failed resend returned above and kept
			// the earlier one.
			_ticket = LoginHelper.GetString(result, "TICKET");
			Message = message ?? Resources.PasswordSending;
			IsSent = true;
		}

		/// <summary>
		/// Checks the code; when right, keeps the session and sends AuthenticatedByTempPass.
		/// </summary>
		public async void CheckTempPass()
		{
			// IsSent stops a check before any code was requested, while _ticket would still be
			// null.
			if (!IsSent || string.IsNullOrWhiteSpace(Password))
			{
				ApplicationBase.Current.ShowToast(Resources.TempPasswordIsIncorrect);
				return;
			}

			Dictionary<string, object> result;
			using (new Busy(this))
			{
				result = await AltLoginRepository.CheckTempPasswordAlt(Password.Trim(), _ticket);
			}
			if (result == null)
				return;

			if (!LoginHelper.IsSuccess(result))
			{
				ApplicationBase.Current.ShowToast(LoginHelper.GetString(result, "MESSAGE") ?? Resources.TempPasswordIsIncorrect);
				return;
			}

			// The session is built from this response's TICKET and LOGIN, not from the ticket of
			// the send step.
			LoginHelper.SetSession(LoginHelper.GetString(result, "TICKET"), LoginHelper.GetString(result, "LOGIN"));
			MessagingCenter.Send(ApplicationBase.Current, "AuthenticatedByTempPass");
		}
	}
}
