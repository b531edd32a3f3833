/*
 * Signer and signature details returned with a successful signature result: signing time, signer,
 * contact, organization, state codes, key issuer and key number.
 */
namespace Common.EUSign.Model
{
	using System;

	public class SignatureInfo
	{
		public DateTime DateSign { get; set; }

		public string UserSign { get; set; }

		public string Email { get; set; }

		public string Post { get; set; }

		public string Organization { get; set; }

		public string City { get; set; }

		public string OrganizationStateCode { get; set; }

		public string UserStateCode { get; set; }

		public string KeyCertificationCenter { get; set; }

		public string KeyNumber { get; set; }
	}
}
