/*
 * Reads analytics settings from an IConfiguration and falls back to built-in defaults. Each
 * property reads its key again on every access, so later configuration changes are seen. A null
 * configuration, a missing key or a value that fails to parse all give the default. Strings also
 * fall back to the default when they are empty.
 */
using Microsoft.Extensions.Configuration;

namespace Unity.Licensing.Analytics
{
    public class AnalyticConfiguration : IAnalyticConfiguration
    {
        private readonly IConfiguration m_Config;

        public const string IsAnalyticsDisabledConfigKey = "Analytics::IsDisabled";
        private const bool k_IsAnalyticsDisabledDefault = false;

        public const string IsAnalyticsOptedOutConfigKey = "Analytics::OptOut";
        /// <summary>
        /// Analytics counts as opted out unless this key parses as false, including when there is
        /// no configuration at all.
        /// </summary>
        private const bool k_IsAnalyticsOptedOutDefault = true;

        public const string BigQueryExportUrlConfigKey = "Analytics::BigQueryExportUrl";
        private const string k_BigQueryExportUrlDefault = "https://collector.example/v1/events";

        public const string BigQueryScheduledDelayMillisecondsConfigKey = "Analytics::BigQueryScheduledDelayMilliseconds";
        private const int k_BigQueryScheduledDelayMillisecondsDefault = 5_000;

        public AnalyticConfiguration(IConfiguration config)
        {
            m_Config = config;
        }
        public string BigQueryExportUrl => GetString(BigQueryExportUrlConfigKey, k_BigQueryExportUrlDefault);
        public int BigQueryScheduledDelayMilliseconds => GetInt(BigQueryScheduledDelayMillisecondsConfigKey, k_BigQueryScheduledDelayMillisecondsDefault);
        /// <summary>
        /// Because these members are virtual, a subclass can replace the lookup.
        /// </summary>
        public virtual bool IsAnalyticsDisabled => GetBool(IsAnalyticsDisabledConfigKey, k_IsAnalyticsDisabledDefault);
        public virtual bool IsOptedOut => GetBool(IsAnalyticsOptedOutConfigKey, k_IsAnalyticsOptedOutDefault);

        private string GetString(string key, string defaultValue)
        {
            if (m_Config == null)
            {
                return defaultValue;
            }

            var value = m_Config[key];
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }

            return defaultValue;
        }

        private bool GetBool(string key, bool defaultValue)
        {
            if (m_Config == null)
            {
                return defaultValue;
            }

            // bool.TryParse accepts true or false in any letter case, with surrounding whitespace.
            // Values such as "1" or "yes", and a missing key (null), fail and give the default.
            var isParsed = bool.TryParse(m_Config[key], out bool value);

            if (!isParsed)
            {
                return defaultValue;
            }

            return value;
        }

        private int GetInt(string key, int defaultValue)
        {
            if (m_Config == null)
            {
                return defaultValue;
            }

            // A value of "5000" parses. Values like "5,000" or "5e3" fail and give the default of
            // 5000.
            var isParsed = int.TryParse(m_Config[key], out int value);

            if (!isParsed)
            {
                return defaultValue;
            }

            return value;
        }
    }
}
