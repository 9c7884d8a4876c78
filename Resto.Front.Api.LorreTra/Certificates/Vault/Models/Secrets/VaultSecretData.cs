/*
 * Inner data object of a KV version 2 secret read: the secret's own fields deserialize into T, and
 * the version details go into VaultSecretMetadata. The class, new() constraint is repeated along
 * the generic chain from VaultClient.GetSecret down to this type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Resto.Front.Api.LorreTra.Certificates.Vault.Models.Secrets
{
    
    public class VaultSecretData<T> where T : class, new()
    {
        [JsonProperty("data")]
        public T Data { get; set; }

        [JsonProperty("metadata")]
        public VaultSecretMetadata Metadata { get; set; }
    }

    public class VaultSecretMetadata
    {
        [JsonProperty("created_time")]
        public DateTime CreatedTime { get; set; }

        [JsonProperty("custom_metadata")]
        public Dictionary<string, object> CustomMetadata { get; set; }

        [JsonProperty("deletion_time")]
        public DateTime? DeletionTime { get; set; }

        [JsonProperty("destroyed")]
        public bool Destroyed { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }
    }
}
