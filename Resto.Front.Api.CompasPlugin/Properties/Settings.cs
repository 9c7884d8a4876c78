/*
 * Per-user plug-in settings backed by ApplicationSettingsBase. Each property reads and writes the
 * indexer under its own name. A value never stored falls back to its DefaultSettingValue text,
 * converted to the property's type.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace Resto.Front.Api.CompasPlugin.Properties
{
    public sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one shared instance for use from several threads; changes made
        /// through the setters persist only once Save is called.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("server.pfx")]
        public string ServerCert
        {
            get { return (string)this["ServerCert"]; }
            set { this["ServerCert"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ServerCertPassword
        {
            get { return (string)this["ServerCertPassword"]; }
            set { this["ServerCertPassword"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("8443")]
        public int Port
        {
            // The getter only unboxes; the settings provider has already converted the default
            // text 8443 into an int.
            get { return (int)this["Port"]; }
            set { this["Port"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PinCode
        {
            get { return (string)this["PinCode"]; }
            set { this["PinCode"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Compas")]
        public string PaymentType
        {
            get { return (string)this["PaymentType"]; }
            set { this["PaymentType"] = value; }
        }

        // Paths of the PEM public keys (-----BEGIN PUBLIC KEY-----) of the clients let in.
        [UserScopedSetting]
        [DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>client.pem</string>\r\n</ArrayOfString>")]
        public StringCollection PublicKey
        {
            // The default is the XML form of a StringCollection with the single entry client.pem,
            // which the provider deserializes into the collection.
            get { return (StringCollection)this["PublicKey"]; }
            set { this["PublicKey"] = value; }
        }
    }
}
