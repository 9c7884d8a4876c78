/*
 * Maps string keys to a maximum borrow duration counted in days.
 */
using System.Collections.Generic;

namespace Unity.Licensing.Server.Shared
{
    public class BorrowInformation
    {
        public Dictionary<string, int> MaxBorrowDurationDays { get; set; }
    }
}
