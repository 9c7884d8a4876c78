/*
 * Flat data record for one past lease: its token, its creation, renewal and expiry times in UTC,
 * revocation details, license type, the client environment, and the toolset it was taken for.
 */
using System;

namespace Unity.Licensing.Server.Shared.Contracts
{
    public class LeaseHistorical
    {
        public string Token { get; set; }
        public DateTime ExpiryTimeUtc { get; set; }
        public DateTime CreatedTimeUtc { get; set; }
        public DateTime LicenseLastUpdatedUtc { get; set; }
        public DateTime LastRenewalTimeUtc { get; set; }
        public bool IsRevoked { get; set; }
        /// <summary>
        /// Nullable, so a record can carry no revocation time; IsRevoked holds the flag on its own.
        /// </summary>
        public DateTime? RevocationTimeUtc { get; set; }
        public string RevocationReason { get; set; }
        public string RevocationUser { get; set; }
        public string LicenseType { get; set; }
        public string EnvironmentUser { get; set; }
        public string EnvironmentDomain { get; set; }
        public string EnvironmentHostname { get; set; }
        public string Context { get; set; }
        public string ToolsetId { get; set; }
        public string ToolsetName { get; set; }
    }
}
