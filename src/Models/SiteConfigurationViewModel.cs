/*
 * Form model for the site settings: Exchange service credentials, a license key or demo use, a
 * fixed EWS server URL or autodiscovery, and application impersonation. DisplayName sets each
 * field's label.
 */
using System.ComponentModel;

namespace ExchangeCloudConnector.Models
{
    public class SiteConfigurationViewModel
    {
        [DisplayName("Username")]
        public string Username { get; set; }
        [DisplayName("Password")]
        public string Password { get; set; }
        [DisplayName("License Key")]
        public string LicenseKey { get; set; }
        public string CurrentServiceUser { get; set; }
        public string CurrentLicenseKey { get; set; }
        public string CurrentVersion { get; set; }
        [DisplayName("Use Demo (90 days)")]
        public bool UseDemo { get; set; }
        [DisplayName("EWS Server URL")]
        public string EwsServerUrl { get; set; }
        /// <summary>
        /// When set, the server URL is found from the account's email address instead of from
        /// EwsServerUrl.
        /// </summary>
        [DisplayName("Find server URL based on email address")]
        public bool EnableAutodiscovery { get; set; }
        [DisplayName("Use Application Impersonation")]
        public bool EnableApplicationImpersonation { get; set; }

    }
}
