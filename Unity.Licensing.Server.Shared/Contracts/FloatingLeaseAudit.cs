/*
 * Obsolete data record for a floating lease audit event, holding user and machine identifiers, the
 * lease id, the action type and a UTC timestamp.
 */
using Unity.Licensing.Server.Shared.Storage.Audit;
using System;

namespace Unity.Licensing.Server.Shared.Contracts
{
    /// <summary>
    /// Any use of this type is flagged as obsolete with a message naming LeaseAudit, which has the
    /// same properties plus Token.
    /// </summary>
    [Obsolete("Please use LeaseAudit instead as it replaces this object.")]
    public class FloatingLeaseAudit
    {
        public string UserIdentifier { get; set; }
        public string HashedUserIdentifier { get; set; }
        public string MachineIdentifier { get; set; }
        public int FloatingLeaseId { get; set; }
        public AuditActionTypes AuditActionType { get; set; }
        public string ClientContext { get; set; }
        public string AdditionalInformations { get; set; }
        public DateTime TimestampUtc { get; set; }
    }
}
