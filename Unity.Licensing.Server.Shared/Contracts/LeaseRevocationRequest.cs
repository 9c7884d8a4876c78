/*
 * Request body that carries the reason for revoking a lease.
 */
using Newtonsoft.Json;

namespace Unity.Licensing.Server.Shared.Contracts
{
    public class LeaseRevocationRequest
    {
        /// <summary>
        /// Json.NET uses this private constructor when deserializing, so a body that omits Reason
        /// gives "N/A" rather than null.
        /// </summary>
        [JsonConstructor]
        private LeaseRevocationRequest()
        {
            Reason = "N/A";
        }

        public LeaseRevocationRequest(string reason)
        {
            Reason = reason;
        }

        public string Reason { get; set; }
    }
}
