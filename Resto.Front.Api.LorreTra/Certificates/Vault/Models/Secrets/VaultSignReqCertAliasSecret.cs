using Newtonsoft.Json;

namespace Resto.Front.Api.LorreTra.Certificates.Vault.Models.Secrets
{
	// Модель секрета из хранилища Vault с данными ключа ?
	// https://www.taltato.ru/sbp/qr/doc/?section=c_attach&direction=out
	internal class VaultSignReqCertAliasSecret
	{
		/// <summary>
		/// Alias of the request-signing certificate, read from the "alias" field.
		/// </summary>
		[JsonProperty("alias")]
		public string Alias { get; set; }
	}
}
