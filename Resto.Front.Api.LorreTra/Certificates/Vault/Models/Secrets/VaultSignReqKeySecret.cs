using Newtonsoft.Json;

namespace Resto.Front.Api.LorreTra.Certificates.Vault.Models.Secrets
{
	// Модель секрета из хранилища Vault с данными ключа ?
	// https://www.taltato.ru/sbp/qr/doc/?section=c_attach&direction=out
	internal class VaultSignReqKeySecret
	{
		/// <summary>
		/// Signing private key, stored as text in the "key" field. The property name differs from
		/// the JSON name.
		/// </summary>
		[JsonProperty("key")]
		public string PrivateKey { get; set; }
	}
}
