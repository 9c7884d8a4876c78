/*
 * Shared constants: fixed title strings for problem-details error responses and a five-minute time
 * limit.
 */
using System;

namespace Unity.Licensing.Server.Shared
{
    public static class Constants
    {
        /// <summary>
        /// These are const values, so they are compiled into each assembly that references them;
        /// changing one means rebuilding those assemblies.
        /// </summary>
        public static class ProblemDetailsTitles
        {
            public const string InvalidRequest = "Invalid Request";
            public const string SeatAssignmentFailed = "Seat Assignment Failed";
            public const string BulkAssignmentFailed = "Bulk Assignment Failed";
            public const string SeatRevocationFailed = "Seat Revocation Failed";
            public const string ToolsetNotFound = "Toolset Not Found";
            public const string UserNotFound = "User Not Found";
            public const string RequestFailed = "Request Failed";
            public const string InternalServerError = "Internal Server Error";
        }

        /// <summary>
        /// Built from hours 0, minutes 5 and seconds 0, so the limit is five minutes; the getter
        /// returns that same value each time.
        /// </summary>
        public static TimeSpan ServerTimeOutOfSyncLimit { get; } = new TimeSpan(0,5,0);
    }
}
