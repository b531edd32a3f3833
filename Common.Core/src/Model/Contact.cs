using Newtonsoft.Json;

namespace Common.Core.Model
{
	/// <summary>
	/// Контактные данные пользователя
	/// </summary>
	public class Contact
	{
		/// <summary>
		/// The USERID key identifies the contact, and it is the value the id constructor fills in.
		/// </summary>
		[JsonProperty("USERID")]
		public string UserId;
		/// <summary>
		/// Телефон
		/// </summary>
		[JsonProperty("PHONE")]
		public string Phone;
		/// <summary>
		/// Email
		/// </summary>
		[JsonProperty("EMAIL")]
		public string Email;
		/// <summary>
		/// Идентификатор фотографии
		/// </summary>
		[JsonProperty("PHOTO")]
		public string PhotoName;
		/// <summary>
		/// HASH фотографии
		/// </summary>
		[JsonProperty("HASH")]
		public string Hash;
		/// <summary>
		/// ФИО пользователя
		/// </summary>
		[JsonProperty("FIO")]
		public string Name;

		/// <summary>
		/// Newtonsoft.Json needs this parameterless constructor to build instances when
		/// deserializing.
		/// </summary>
		public Contact()
		{
		}

		/// <summary>
		/// Starts the hash as an empty string rather than null, so a new contact always carries a
		/// hash value.
		/// </summary>
		public Contact(string id)
		{
			UserId = id;
			Hash = "";
		}
	}
}
