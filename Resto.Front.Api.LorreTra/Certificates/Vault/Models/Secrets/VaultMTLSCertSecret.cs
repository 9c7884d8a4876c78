/*
 * Secret payload holding the mTLS certificate as text under the "cert" key.
 */
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;

namespace Resto.Front.Api.LorreTra.Certificates.Vault.Models.Secrets
{
	public class VaultMTLSCertSecret
	{
		[JsonProperty("cert")]
		public string Certificate { get; set; }
	}
}
