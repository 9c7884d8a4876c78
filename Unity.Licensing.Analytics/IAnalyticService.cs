/*
 * Flush and shutdown of analytics; each waits indefinitely unless given a millisecond timeout.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Unity.Licensing.Analytics
{
    public interface IAnalyticService
    {
        Task<bool> ForceFlush(int timeoutMilliseconds = Timeout.Infinite);
        bool ShutDown(int timeoutMilliseconds = Timeout.Infinite);
    }
}
