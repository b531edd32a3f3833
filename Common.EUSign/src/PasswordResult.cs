/*
 * Outcome of the password prompt; whenever setPassword returns IsSet false, ErrorResult is set.
 */
namespace Common.EUSign
{
	internal class PasswordResult
	{
		public bool IsSet { get; set; }

		public string Password { get; set; }

		public bool Remember { get; set; }

		public SignatureResult ErrorResult { get; set; }
	}
}
