/*
 * Newtonsoft.Json shapes for an event log: EventLog holds identifying fields, start and end dates,
 * and two lists of EventWeb entries, each pairing a service name, a date and a data string.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Common.Core.Model
{
	/// <summary>
	/// Класс журнала события
	/// </summary>
	public class EventLog
	{
		[JsonProperty("APPID")]
		public string AppId { get; set; }
		[JsonProperty("NAME")]
		public string Name { get; set; }
		[JsonProperty("STARTDATE")]
		public DateTime StartDate { get; set; }
		/// <summary>
		/// Requests and Responses use the same EventWeb type but are kept as separate lists.
		/// </summary>
		[JsonProperty("REQUESTS")]
		public List<EventWeb> Requests { get; set; }
		[JsonProperty("RESPONSES")]
		public List<EventWeb> Responses { get; set; }
		[JsonProperty("ENDDATE")]
		public DateTime EndDate { get; set; }
		[JsonProperty("TICKET")]
		public string Ticket { get; set; }
	}

	/// <summary>
	/// Класс обмена данных
	/// </summary>
	public class EventWeb
	{
		[JsonProperty("SERVICE")]
		public string Service { get; set; }
		[JsonProperty("DATE")]
		public DateTime Date { get; set; }
		[JsonProperty("DATA")]
		public string Data { get; set; }
	}
}
