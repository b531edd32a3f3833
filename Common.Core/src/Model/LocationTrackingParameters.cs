using Newtonsoft.Json;

namespace Common.Core.Model
{
	/// <summary>
	/// Параметры отслеживания устройства: трек, адрес для отправки точек и интервал
	/// </summary>
	public class LocationTrackingParameters
	{
		[JsonProperty("TRACKID")]
		public int TrackId { get; set; }
		[JsonProperty("URL")]
		public string Url { get; set; }
		/// <summary>
		/// Интервал между точками, в секундах
		/// </summary>
		[JsonProperty("INTERVAL")]
		public int Interval { get; set; }
	}
}
