/*
 * Read-only typed plug-in settings. Each getter casts the indexer's value under its own name. The
 * code reads them where needed: the plug-in constructor copies use_fz54, SBP.Post uses sbp_url as
 * the base of every bank call, and the intervals set the polling timing.
 */
using System.Configuration;

namespace Resto.Front.Api.LorreTra.Properties
{
    /// <summary>
    /// Plug-in settings; values come from the applicationSettings section of the host's configuration,
    /// else the defaults below.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single shared instance so that several threads can read it.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default { get { return defaultInstance; } }

        /// <summary>
        /// SBP.Post resolves the method name against this base with new Uri(base, method), so the
        /// trailing slash matters: a base ending in /api/ turns "qr" into /api/qr, while one ending
        /// in /api turns it into /qr.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("http://127.0.0.1:8085/")]
        public string sbp_url { get { return (string)this["sbp_url"]; } }

        /// <summary>
        /// The plug-in constructor copies this into LorreTra.use_fz54 once, so a changed value is
        /// seen only after the plug-in loads again.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool use_fz54 { get { return (bool)this["use_fz54"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool use_cash_links { get { return (bool)this["use_cash_links"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string default_cash_link { get { return (string)this["default_cash_link"]; } }

        /// <summary>PIN of the user who changes the payment sum in OnPaymentAdded.</summary>
        [ApplicationScopedSetting, DefaultSettingValue("00000000")]
        public string change_sum_pin { get { return (string)this["change_sum_pin"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("True")]
        public bool print_on_receipt_printer { get { return (bool)this["print_on_receipt_printer"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("f1")]
        public string before_qr_size { get { return (string)this["before_qr_size"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("Оплата через СБП")]
        public string before_qr_text { get { return (string)this["before_qr_text"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("f0")]
        public string after_qr_size { get { return (string)this["after_qr_size"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("Отсканируйте QR-код в приложении банка")]
        public string after_qr_text { get { return (string)this["after_qr_text"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("normal")]
        public string qrsize { get { return (string)this["qrsize"]; } }

        /// <summary>Milliseconds before the first state request.</summary>
        [ApplicationScopedSetting, DefaultSettingValue("3000")]
        public int first_interval { get { return (int)this["first_interval"]; } }

        /// <summary>Milliseconds between later state requests.</summary>
        [ApplicationScopedSetting, DefaultSettingValue("1000")]
        public int fastfood_interval { get { return (int)this["fastfood_interval"]; } }

        /// <summary>Path of the client certificate (CRT); empty for none.</summary>
        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string client_certificate { get { return (string)this["client_certificate"]; } }

        /// <summary>Path of the client certificate's PEM private key.</summary>
        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string client_certificate_key { get { return (string)this["client_certificate_key"]; } }
    }
}
