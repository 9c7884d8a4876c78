/*
 * Secret-read response whose data field holds a VaultSecretData wrapper; T is the secret shape, so
 * the payload sits at Data.Data.
 */
using Newtonsoft.Json;
using Resto.Front.Api.LorreTra.Certificates.Vault.Models.Secrets;

namespace Resto.Front.Api.LorreTra.Certificates.Vault.Models.Response
{
    // https://www.vaultproject.io/api-docs/secret/kv/kv-v2#read-secret-version
    public class VaultSecretResponse<T> : VaultBaseResponse where T : class, new()
    {
        [JsonProperty("data")]
        public VaultSecretData<T> Data { get; set; }
    }
}
