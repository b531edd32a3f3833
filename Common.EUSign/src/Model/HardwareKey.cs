/*
 * Key on a hardware device, identified by a type index and a device index.
 */
namespace Common.EUSign.Model
{
	using Newtonsoft.Json;

	public class HardwareKey : KeyBase
	{
		[JsonProperty("TYPEINDEX")]
		public int TypeIndex { get; set; }

		[JsonProperty("DEVICEINDEX")]
		public int DeviceIndex { get; set; }

	}
}
