/*
 * Envelope fields shared by Vault JSON responses, inherited by the login and secret-read models.
 * It is abstract, so only those subclasses are deserialized, and VaultClient reads none of these
 * fields directly.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Resto.Front.Api.LorreTra.Certificates.Vault.Models.Response
{
    // https://www.vaultproject.io/api-docs/auth/approle#sample-response
    public abstract class VaultBaseResponse
    {
        [JsonProperty("lease_id")]
        public string LeaseId { get; set; }

        [JsonProperty("lease_duration")]
        public int LeaseDuration { get; set; }

        [JsonProperty("renewable")]
        public bool Renewable { get; set; }

        [JsonProperty("request_id")]
        public string RequestId { get; set; }

        [JsonProperty("warnings")]
        public List<string> Warnings { get; set; }

        [JsonProperty("mount_type")]
        public string MountType { get; set; }
    }
}
