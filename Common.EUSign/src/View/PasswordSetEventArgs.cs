/*
 * Event data raised when the password popup closes: whether a password was confirmed, its text and
 * the remember choice.
 */
namespace Common.EUSign.View
{
	using System;

	public class PasswordSetEventArgs : EventArgs
	{
		public bool IsSet { get; set; }

		public string Password { get; set; }

		public bool Remember { get; set; }

		/// <summary>
		/// Leaves IsSet and Remember false and Password null.
		/// </summary>
		public PasswordSetEventArgs()
		{ }

		public PasswordSetEventArgs(bool isSet, string password, bool remember)
		{
			IsSet = isSet;
			Password = password;
			Remember = remember;
		}

	}
}
