using Newtonsoft.Json;

namespace Common.Core.Model
{
	/// <summary>
	/// Результат запроса с сообщением об ошибке или об успехе
	/// </summary>
	public class RequestResult
	{
		[JsonProperty("SUCCESS")]
		public bool Success { get; set; }
		[JsonProperty("ERRORMESSAGE")]
		public string ErrorMessage { get; set; }
		[JsonProperty("SUCCESSMESSAGE")]
		public string SuccessMessage { get; set; }
	}
}
