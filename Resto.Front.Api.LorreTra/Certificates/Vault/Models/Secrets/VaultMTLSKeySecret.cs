/*
 * Secret payload holding the mTLS key string under "key".
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.LorreTra.Certificates.Vault.Models.Secrets
{
	public class VaultMTLSKeySecret
	{
		[JsonProperty("key")]
		public string Key { get; set; }
	}
}
