/*
 * Outcome of signing or verifying: a failure carries a message, a success carries the signature
 * string and the signer details.
 */
namespace Common.EUSign
{
	using Model;

	public class SignatureResult : EUResultBase
	{
		public SignatureResult(string error) : base(error) { }

		public SignatureResult(EUError error) : base(error) { }

		public SignatureResult(string signature, SignatureInfo info)
		{
			Success = true;
			Signature = signature;
			Info = info;
		}

		public string Signature { get; }

		public SignatureInfo Info { get; }
	}
}
