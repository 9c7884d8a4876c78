/*
 * One page of results with its index, plus a settable total and page size that decide whether more
 * pages follow.
 */
using System.Collections.Generic;

namespace Unity.Licensing.Server.Shared.Paging;

public class PagedResult<T>
{
    public static readonly PagedResult<T> Empty = new(0, System.Array.Empty<T>());
    
    public PagedResult(int pageIndex, IEnumerable<T> items)
    {
        PageIndex = pageIndex;
        Items = items;
    }

    public int Total { get; set; }
    public int PageSize { get; set; }
    public int PageIndex { get; }
    public IEnumerable<T> Items { get; }

    /// <summary>
    /// Pages are zero-based. With size 10 and total 25, index 1 gives 20 &lt; 25, so true; index 2
    /// gives 30, so false. A PageSize of 0 always gives false.
    /// </summary>
    public bool HasMore => PageSize > 0 && (PageIndex + 1) * PageSize < Total;
}
