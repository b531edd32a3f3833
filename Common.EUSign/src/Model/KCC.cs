/*
 * Certification center description deserialized from the embedded CAs.json list; SignOnce and
 * SecurityConnect install it into EUSettings.CertificationCenter. It holds issuer names plus
 * several service addresses, each paired with a port kept as a string.
 */
namespace Common.EUSign.Model
{
	using Newtonsoft.Json;
	using System.Collections.Generic;

	public class KCC
	{
		[JsonProperty("issuerCNs")]
		public List<string> Names { get; set; }

		[JsonProperty("address")]
		public string Address { get; set; }

		[JsonProperty("cmpAddress")]
		public string CmpAddress { get; set; }

		[JsonProperty("cmpAddressPort")]
		public string CmpPort { get; set; }

		[JsonProperty("tspAddress")]
		public string TspAddress { get; set; }

		[JsonProperty("tspAddressPort")]
		public string TspPort { get; set; }

		[JsonProperty("ocspAccessPointAddress")]
		public string OcspAccessPointAddress { get; set; }

		[JsonProperty("ocspAccessPointPort")]
		public string ocspAccessPointPort { get; set; }

		[JsonProperty("certsInKey")]
		public bool certsInKey { get; set; }
	}
}
