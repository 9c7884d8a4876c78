/*
 * Login response: inherited envelope fields plus the auth block, whose lease_duration, not the
 * top-level one, sets token expiry.
 */
using Newtonsoft.Json;
using Resto.Front.Api.LorreTra.Certificates.Vault.Models.Auth;

namespace Resto.Front.Api.LorreTra.Certificates.Vault.Models.Response
{
    // https://www.vaultproject.io/api-docs/auth/approle#sample-response
    public class VaultAuthResponse : VaultBaseResponse
    {
        [JsonProperty("auth")]
        public VaultAuthData Auth { get; set; }
    }
}
