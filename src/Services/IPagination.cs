/*
 * Describes one page of an enumerable result: its position and size, the total counts, its item
 * range, and whether neighbouring pages exist.
 */
using System.Collections;

namespace Ralmevan.CacheBuster.Services
{
    public interface IPagination : IEnumerable
    {
        int PageNumber { get; }

        int PageSize { get; }

        int TotalItems { get; }

        int TotalPages { get; }

        int FirstItem { get; }

        int LastItem { get; }

        bool HasPreviousPage { get; }

        bool HasNextPage { get; }
    }
}
