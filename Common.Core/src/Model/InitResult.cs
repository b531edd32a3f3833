using Newtonsoft.Json;
using System.Collections.Generic;

namespace Common.Core.Model
{
	/// <summary>
	/// Класс результата запроса версии и принадлежности пользователя к проекту
	/// </summary>
	public class InitResult
	{
		/// <summary>
		/// Корректный запрос
		/// </summary>
		public const int SUCCESS_STATUS = 0;
		/// <summary>
		/// Модуль не принадлежит проекту
		/// </summary>
		public const int MODULE_ERROR = 1;
		/// <summary>
		/// Проект недоступен для пользователя
		/// </summary>
		public const int PROJECT_ERROR = 2;
		/// <summary>
		/// Корректный запрос, но доступен более новый модуль
		/// </summary>
		public const int NEED_NEW_VERSION = 3;
		/// <summary>
		/// Недоступен обязательный для использования модуль
		/// </summary>
		public const int NEED_UPDATE_APP = 4;
		/// <summary>
		/// Код ответа
		/// </summary>
		[JsonProperty("STATUS")]
		public int Status { get; set; }
		/// <summary>
		/// Дополнительные параметры
		/// </summary>
		[JsonProperty("ADDITIONAL")]
		public Dictionary<string, string> Additional { get; set; }
	}
}
