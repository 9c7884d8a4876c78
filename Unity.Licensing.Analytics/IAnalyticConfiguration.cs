/*
 * Read-only analytics options: export URL, scheduled delay in milliseconds, and disable and
 * opt-out flags.
 */
namespace Unity.Licensing.Analytics
{
    public interface IAnalyticConfiguration
    {
        string BigQueryExportUrl { get; }
        int BigQueryScheduledDelayMilliseconds { get; }
        bool IsAnalyticsDisabled { get; }
        bool IsOptedOut { get; }
    }
}
