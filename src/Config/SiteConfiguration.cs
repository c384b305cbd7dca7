/*
 * Maps the siteConfiguration config section onto typed properties and can write it back out as
 * XML. The password attribute holds encrypted text: the Password setter encrypts, the getter goes
 * through TryDecrypt, and EncryptedPassword returns the stored text unchanged. IsReadOnly always
 * returns false, so the setters can change a section obtained from ConfigurationManager.
 */
using System.Configuration;
using ExchangeCloudConnector.Helpers;

namespace ExchangeCloudConnector.Config
{
    public class SiteConfiguration : ConfigurationSection
    {
        private readonly EncryptionHelper encryptionHelper = new EncryptionHelper();

        /// <summary>
        /// Puts an XML declaration in front of the section serialized in Full save mode, which
        /// writes every property, including those left at their defaults. Trim removes surrounding
        /// whitespace so the declaration sits directly before the root element.
        /// </summary>
        public string Serialize()
        {
            return "<?xml version=\"1.0\"?>" + SerializeSection(null, "siteConfiguration", ConfigurationSaveMode.Full).Trim();
        }

        public override bool IsReadOnly()
        {
            return false;
        }

        [ConfigurationProperty("username", IsRequired = true)]
        public virtual string UserName
        {
            get { return (string)this["username"]; }
            set { this["username"] = value; }
        }

        [ConfigurationProperty("password", IsRequired = true)]
        public virtual string Password
        {
            get { return encryptionHelper.TryDecrypt((string)this["password"]); }
            set { this["password"] = encryptionHelper.Encrypt(value); }
        }

        [ConfigurationProperty("licenseKey", IsRequired = false)]
        public virtual string LicenseKey
        {
            get { return (string)this["licenseKey"]; }
            set { this["licenseKey"] = value; }
        }

        [ConfigurationProperty("demoKey", IsRequired = false)]
        public virtual string DemoKey
        {
            // An empty demoKey value is read back as null.
            get { return this["demoKey"] as string == "" ? null : this["demoKey"] as string; }
            set { this["demoKey"] = value; }
        }

        public string EncryptedPassword
        {
            get { return (string) this["password"]; }
        }

        [ConfigurationProperty("enableExchangeTracing", IsRequired = false)]
        public bool EnableExchangeTracing
        {
            get { return (bool)this["enableExchangeTracing"]; }
            set { this["enableExchangeTracing"] = value; }
        }

        [ConfigurationProperty("enableExchangeTracingFullCapture", IsRequired = false)]
        public bool EnableExchangeTracingFullCapture
        {
            get { return (bool) this["enableExchangeTracingFullCapture"]; }
            set { this["enableExchangeTracingFullCapture"] = value; }
        }

        [ConfigurationProperty("exchangeVersion", IsRequired = false)]
        public string ExchangeVersion
        {
            get { return (string) this["exchangeVersion"]; }
            set { this["exchangeVersion"] = value; }
        }

        /// <summary>
        /// Unlike the tracing switches, application impersonation defaults to true and is on unless
        /// the attribute sets it to false.
        /// </summary>
        [ConfigurationProperty("enableApplicationImpersonation", DefaultValue = true, IsRequired = false)]
        public virtual bool EnableApplicationImpersonation
        {
            get { return (bool)this["enableApplicationImpersonation"]; }
            set { this["enableApplicationImpersonation"] = value; }
        }

        [ConfigurationProperty("ewsServerUrl", IsRequired = false)]
        public virtual string EwsServerUrl
        {
            get { return (string)this["ewsServerUrl"]; }
            set { this["ewsServerUrl"] = value; }
        }
    }
}
