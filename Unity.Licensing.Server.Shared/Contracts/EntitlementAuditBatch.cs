/*
 * Groups a read-only collection of entitlement audits under one client context.
 */
using System.Collections.Generic;

namespace Unity.Licensing.Server.Shared.Contracts
{
    public class EntitlementAuditBatch
    {
        public ClientContext ContextInfo { get; set; }
        public IReadOnlyCollection<EntitlementAudit> Audits { get; set; }
    }
}
