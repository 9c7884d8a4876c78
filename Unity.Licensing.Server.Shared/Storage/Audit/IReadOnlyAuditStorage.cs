/*
 * Read-only query contract over stored audits: each method takes a date range and a page index and
 * returns one page as a PagedResult.
 */
using Unity.Licensing.Server.Shared.Paging;
using Unity.Licensing.Server.Shared.Contracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Licensing.Server.Shared.Storage.Audit
{
    public interface IReadOnlyAuditStorage
    {
        Task<PagedResult<EntitlementAudit>> RetrieveEntitlementAudits(DateTime rangeStart, DateTime rangeEnd,
            int pageIndex);

        /// <summary>
        /// Flagged obsolete; RetrieveLeaseAudits returns LeaseAudit records instead.
        /// </summary>
        [Obsolete("Please use RetrieveLeaseAudits instead")]
        Task<PagedResult<FloatingLeaseAudit>> RetrieveFloatingLeaseAudits(DateTime rangeStart, DateTime rangeEnd,
            int pageIndex);

        /// <summary>
        /// The leaseTypes argument is optional and defaults to null.
        /// </summary>
        Task<PagedResult<LeaseAudit>> RetrieveLeaseAudits(DateTime rangeStart, DateTime rangeEnd,
            int pageIndex, IEnumerable<LeaseType> leaseTypes = null);
    }
}
