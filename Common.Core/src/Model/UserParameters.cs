/*
 * User profile fields read from server JSON. The JsonProperty attributes map the server's
 * upper-case keys, and FIO fills Name.
 */
using Newtonsoft.Json;

namespace Common.Core.Model
{
	/// <summary>
	/// Параметры пользователя
	/// </summary>
	public class UserParameters
	{
		[JsonProperty("USERID")]
		public string UserId { get; set; }
		[JsonProperty("LOGIN")]
		public string Login { get; set; }
		[JsonProperty("FIO")]
		public string Name { get; set; }
		[JsonProperty("PHONE")]
		public string Phone { get; set; }
		[JsonProperty("EMAIL")]
		public string Email { get; set; }
	}
}
