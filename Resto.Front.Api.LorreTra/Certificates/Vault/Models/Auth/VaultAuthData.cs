/*
 * Maps the auth block of a Vault AppRole login response with Newtonsoft.Json attributes.
 * VaultAuthResponse nests it under "auth", and VaultClient reads ClientToken and LeaseDuration
 * from it to cache the token. VaultMfa, VaultMfaConstraint and VaultMfaAny mirror the nested MFA
 * requirement object down to its individual entries.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Resto.Front.Api.LorreTra.Certificates.Vault.Models.Auth
{
    // https://www.vaultproject.io/api-docs/auth/approle#sample-response
    public class VaultAuthData
    {
        /// <summary>
        /// Read by the client, with lease_duration. The rest are mapped for completeness.
        /// </summary>
        [JsonProperty("client_token")]
        public string ClientToken { get; set; }

        [JsonProperty("accessor")]
        public string Accessor { get; set; }

        [JsonProperty("policies")]
        public List<string> Policies { get; set; }

        [JsonProperty("token_policies")]
        public List<string> TokenPolicies { get; set; }

        /// <summary>
        /// Values are typed object, so nested JSON objects arrive as Newtonsoft JToken instances
        /// rather than dictionaries.
        /// </summary>
        [JsonProperty("metadata")]
        public Dictionary<string, object> Metadata { get; set; }

        /// <summary>
        /// Token lifetime in seconds; the client logs in again once it has passed. 0 means no expiry.
        /// </summary>
        [JsonProperty("lease_duration")]
        public int LeaseDuration { get; set; }

        /// <summary>
        /// Parsed but not used to renew; when the lease has passed, VaultClient logs in again
        /// instead.
        /// </summary>
        [JsonProperty("renewable")]
        public bool Renewable { get; set; }

        [JsonProperty("entity_id")]
        public string EntityId { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("orphan")]
        public bool Orphan { get; set; }

        /// <summary>
        /// Null when the JSON omits this field or sends null.
        /// </summary>
        [JsonProperty("mfa_requirement")]
        public VaultMfa MfaRequirement { get; set; }

        /// <summary>
        /// Stays 0, the int default, when the field is absent.
        /// </summary>
        [JsonProperty("num_uses")]
        public int NumUses { get; set; }
    }

    // https://www.vaultproject.io/api-docs/auth/approle#sample-response
    public class VaultMfa
    {
        [JsonProperty("mfa_request_id")]
        public string MfaRequestId { get; set; }

        [JsonProperty("mfa_constraints")]
        public Dictionary<string, List<VaultMfaConstraint>> MfaConstraints { get; set; }
    }

    // https://www.vaultproject.io/api-docs/auth/approle#sample-response
    public class VaultMfaConstraint
    {
        [JsonProperty("any")]
        public List<VaultMfaAny> Any { get; set; }
    }

    // https://www.vaultproject.io/api-docs/auth/approle#sample-response
    public class VaultMfaAny
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("uses")]
        public int Uses { get; set; }
    }
}
