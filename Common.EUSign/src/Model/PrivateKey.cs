/*
 * Key file kept in secure storage, bound to a login and a server id, with the raw key bytes.
 */
namespace Common.EUSign.Model
{
	using Newtonsoft.Json;

	public class PrivateKey : KeyBase
	{
		[JsonProperty("LOGIN")]
		public string Login { get; set; }

		[JsonProperty("KEYDATA")]
		public byte[] KeyData { get; set; }

		[JsonProperty("SERVERURL")]
		public string ServerUrl { get; set; }
	}
}
