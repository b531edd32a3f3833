using Newtonsoft.Json;
using System;

namespace Common.Core.Model
{
	/// <summary>
	/// Класс отчета об ошибке
	/// </summary>
	public class CrashReport
	{
		/// <summary>
		/// Идентификатор отчета
		/// </summary>
		[JsonProperty("REPORT_ID")]
		public string Id { get; set; }
		/// <summary>
		/// Имя пользователя
		/// </summary>
		[JsonProperty("USER_LOGIN")]
		public string UserLogin { get; set; }
		/// <summary>
		/// Код версии приложения
		/// </summary>
		[JsonProperty("APP_VERSION_CODE")]
		public int AppVersionCode { get; set; }
		/// <summary>
		/// Наименование версии
		/// </summary>
		[JsonProperty("APP_VERSION_NAME")]
		public string AppVersionName { get; set; }
		/// <summary>
		/// Имя пакета приложения
		/// </summary>
		[JsonProperty("PACKAGE_NAME")]
		public string PackageName { get; set; }
		/// <summary>
		/// Операционная система
		/// </summary>
		[JsonProperty("OPERATION_SYSTEM")]
		public string OS { get; set; }
		/// <summary>
		/// Версия операционной системы
		/// </summary>
		[JsonProperty("OPERATION_SYSTEM_VERSION")]
		public string OSVersion { get; set; }
		/// <summary>
		/// Марка устройства
		/// </summary>
		[JsonProperty("DEVICE_BRAND")]
		public string DeviceBrand { get; set; }
		/// <summary>
		/// Модель устройства
		/// </summary>
		[JsonProperty("DEVICE_MODEL")]
		public string DeviceModel { get; set; }
		/// <summary>
		/// Путь к файлам
		/// </summary>
		[JsonProperty("FILE_PATH")]
		public string FilesPath { get; set; }
		/// <summary>
		/// Идентификатор сборки
		/// </summary>
		[JsonProperty("SYSTEM_BUILD")]
		public string SystemBuild { get; set; }
		/// <summary>
		/// Объем памяти
		/// </summary>
		[JsonProperty("TOTAL_MEMORY")]
		public string TotalMemory { get; set; }
		/// <summary>
		/// Свободный объем памяти
		/// </summary>
		[JsonProperty("AVAILABLE_MEMORY")]
		public string AvailableMemory { get; set; }
		/// <summary>
		/// Стек ошибки
		/// </summary>
		[JsonProperty("STACK_TRACE")]
		public string StackTrace { get; set; }
		/// <summary>
		/// These configuration fields are sent as plain strings, so any structure inside them is
		/// never parsed by this class.
		/// </summary>
		[JsonProperty("INITIAL_CONFIGURATION")]
		public string InitialConfiguration { get; set; }
		[JsonProperty("CRASH_CONFIGURATION")]
		public string CrashConfiguration { get; set; }
		/// <summary>
		/// Display settings are kept as one string, just like the other configuration fields.
		/// </summary>
		[JsonProperty("DISPLAY_CONFIGURATION")]
		public string DisplayConfiguration { get; set; }
		/// <summary>
		/// Дата запуска приложения
		/// </summary>
		[JsonProperty("APPLICATION_START_DATE")]
		public DateTime AppStartDate { get; set; }
		/// <summary>
		/// Дата краша
		/// </summary>
		[JsonProperty("APPLICATION_CRASH_DATE")]
		public DateTime AppCrashDate { get; set; }
		/// <summary>
		/// Возможности устройства
		/// </summary>
		[JsonProperty("DEVICE_FEATURES")]
		public string DeviceFeatures { get; set; }
		/// <summary>
		/// Окружение
		/// </summary>
		[JsonProperty("ENVIRONMENT")]
		public string Environment { get; set; }
		/// <summary>
		/// Системные настройки
		/// </summary>
		[JsonProperty("SECURE_SETTINGS")]
		public string SecureSettings { get; set; }
		/// <summary>
		/// Глобыльные настройки
		/// </summary>
		[JsonProperty("GLOBAL_SETTINGS")]
		public string GlobalSettings { get; set; }
		/// <summary>
		/// Настройки приложения
		/// </summary>
		[JsonProperty("APPLICATION_PREFERENCES")]
		public string AppSettings { get; set; }
	}
}
