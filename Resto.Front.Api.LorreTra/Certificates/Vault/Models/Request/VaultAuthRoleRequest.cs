/*
 * AppRole login body; VaultClient posts it to the auth URL and omits any null property.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.LorreTra.Certificates.Vault.Models.Request
{
    public class VaultAuthRoleRequest
    {
        [JsonProperty("role_id")]
        public string RoleId { get; set; }

        [JsonProperty("secret_id")]
        public string SecretId { get; set; }
    }
}
