/*
 * Base result for operations: a success flag and an error message, where EUError codes are mapped
 * to localized resource messages.
 */
namespace Common.EUSign.Model
{
	using Properties;

	public class EUResultBase
	{
		/// <summary>
		/// Leaves Success false and Error null; success constructors in subclasses set Success
		/// themselves.
		/// </summary>
		public EUResultBase()
		{

		}

		public EUResultBase(string error)
		{
			Success = false;
			Error = error;
		}

		public EUResultBase(EUError error)
		{
			Success = false;
			Error = GetErrorMessage(error);
		}

		public bool Success { get; set; }
		public string Error { get; set; }

		/// <summary>
		/// ReadKeyError joins the key-reading message and the incorrect-password hint with a period
		/// and a space; CantStartSCClient and any unlisted code share the generic message.
		/// </summary>
		protected string GetErrorMessage(EUError error)
		{
			switch (error)
			{
				case EUError.SignError:
					return Resources.SigningError;
				case EUError.VerifyError:
					return Resources.VerificationError;
				case EUError.ReadKeyError:
					return $"{Resources.ReadingKeyError}. {Resources.PossiblyPasswordIsIncorrect}";
				case EUError.CantStartSCClient:
				default:
					return Resources.EdsUsingError;
			}
		}
	}
}
