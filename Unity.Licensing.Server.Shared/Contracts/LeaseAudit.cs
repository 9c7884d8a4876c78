/*
 * Data record for one lease audit event: the user, the machine, the lease id, the action taken,
 * extra text, a UTC timestamp and the lease token.
 */
using Unity.Licensing.Server.Shared.Storage.Audit;
using System;

namespace Unity.Licensing.Server.Shared.Contracts
{
    public class LeaseAudit
    {
        public string UserIdentifier { get; set; }
        public string HashedUserIdentifier { get; set; }
        public string MachineIdentifier { get; set; }
        public int FloatingLeaseId { get; set; }
        public AuditActionTypes AuditActionType { get; set; }
        public string ClientContext { get; set; }
        public string AdditionalInformations { get; set; }
        public DateTime TimestampUtc { get; set; }
        /// <summary>
        /// Token is the one property that FloatingLeaseAudit lacks.
        /// </summary>
        public string Token { get; set; }
    }
}
