/*
 * Base for stored and hardware keys: a name and an optional password.
 */
namespace Common.EUSign.Model
{
	using Newtonsoft.Json;

	public class KeyBase
	{
		[JsonProperty("NAME")]
		public string Name { get; set; }

		[JsonProperty("PASSWORD")]
		public string Password { get; set; }
	}
}
