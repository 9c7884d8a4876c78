/*
 * Read-only query contract that returns one page of past lease records for a date range and page
 * index.
 */
using Unity.Licensing.Server.Shared.Paging;
using Unity.Licensing.Server.Shared.Contracts;
using System;
using System.Threading.Tasks;

namespace Unity.Licensing.Server.Shared.Storage.HistoricalLeases
{
    public interface IReadOnlyHistoricalLeaseStorage
    {
        Task<PagedResult<LeaseHistorical>> RetrieveHistoricalLeases(DateTime rangeStart, DateTime rangeEnd,
            int pageIndex);
    }
}
