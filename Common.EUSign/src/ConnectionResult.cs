/*
 * Result of a secure connection attempt: a failure carries an error message, a success carries the
 * local port number.
 */
namespace Common.EUSign
{
	using Model;

	public class ConnectionResult : EUResultBase
	{
		public ConnectionResult(string error) : base(error) { }

		public ConnectionResult(EUError error) : base(error) { }

		public ConnectionResult(int localPort)
		{
			Success = true;
			LocalPort = localPort;
		}

		public int LocalPort { get; }
	}
}
