/*
 * Translates between the stored SiteConfiguration and the admin form's view model. Build produces
 * the form state, including a readable license status taken from LicenseKeyValidator.
 * MapFieldsToConfiguration goes the other way: it builds a new configuration in which blank form
 * fields keep the existing values. It also decides whether to clear, keep or newly generate the
 * demo key. Several methods call ValidateLicenseConfiguration separately, so each decision
 * reflects the license state at the time of that call.
 */
using System;
using ExchangeCloudConnector.Config;
using ExchangeCloudConnector.Helpers;
using ExchangeCloudConnector.Models;

namespace ExchangeCloudConnector.Factories
{
    public class SiteConfigurationViewModelFactory
    {
        private readonly LicenseKeyValidator licenseKeyValidator;
        
        public SiteConfigurationViewModelFactory(LicenseKeyValidator licenseKeyValidator)
        {
            this.licenseKeyValidator = licenseKeyValidator;
        }

        public virtual SiteConfigurationViewModel Build(SiteConfiguration siteConfiguration)
        {
            string licenseKeyDescription = null;
            // The demo start date is only used in the ValidDemo branch, where .Value is read.
            var demoStartDate = licenseKeyValidator.GetDemoStartDate();

            var licenseState = licenseKeyValidator.ValidateLicenseConfiguration();
            if (licenseState == LicenseKeyValidation.Valid)
            {
                licenseKeyDescription = string.Format("Licensed -- {0}", siteConfiguration.LicenseKey);
            }
            else if (licenseState == LicenseKeyValidation.ValidDemo)
            {
                // Remaining days are 90 minus the days elapsed since the demo started. For
                // example, a start 30 days ago gives 90 - 30 = 60 days remaining.
                var expirationDate = TimeSpan.FromDays(90).Subtract((DateTime.Today.Subtract(demoStartDate.Value)));
                var days = expirationDate.Days;

                licenseKeyDescription = string.Format("Demo -- {0} days remaining", days);
                
            }
            else if (licenseState == LicenseKeyValidation.DemoExpired)
            {
                licenseKeyDescription = "Demo -- Expired";
            }
            else
            {
                licenseKeyDescription = "Unlicensed";
            }

            return new SiteConfigurationViewModel
                       {
                           CurrentLicenseKey = licenseKeyDescription,
                           CurrentServiceUser = siteConfiguration.UserName,
                           CurrentVersion = "5.1.1",
                           Username = siteConfiguration.UserName,
                           LicenseKey = siteConfiguration.LicenseKey,
                           UseDemo = HasDemoKey(),
                           EnableAutodiscovery = string.IsNullOrEmpty(siteConfiguration.EwsServerUrl),
                           EwsServerUrl = siteConfiguration.EwsServerUrl,
                           EnableApplicationImpersonation = siteConfiguration.EnableApplicationImpersonation
                       };
        }

        public virtual SiteConfiguration MapFieldsToConfiguration(SiteConfigurationViewModel siteConfigurationViewModel, SiteConfiguration siteConfiguration)
        {
            // Choosing autodiscovery stores an empty URL; otherwise a blank URL field keeps the
            // current URL.
            var ewsServerUrl = siteConfigurationViewModel.EnableAutodiscovery 
                                        ? "" : ine(siteConfigurationViewModel.EwsServerUrl, siteConfiguration.EwsServerUrl);

            return new SiteConfiguration
                       {
                           UserName = ine(siteConfigurationViewModel.Username, siteConfiguration.UserName),
                           Password = ine(siteConfigurationViewModel.Password, siteConfiguration.Password),
                           LicenseKey = ine(siteConfigurationViewModel.LicenseKey, siteConfiguration.LicenseKey),
                           DemoKey = GenerateDemoKey(siteConfigurationViewModel, siteConfiguration),
                           EwsServerUrl = ewsServerUrl,
                           EnableApplicationImpersonation = siteConfigurationViewModel.EnableApplicationImpersonation
                       };
        }

        private string GenerateDemoKey(SiteConfigurationViewModel siteConfigurationViewModel, SiteConfiguration siteConfiguration)
        {
            // Captures the license state before the posted key is considered.
            var licenseState = licenseKeyValidator.ValidateLicenseConfiguration();

            // A valid posted license key always clears the demo key.
            if (licenseKeyValidator.ValidateLicenseKey(siteConfigurationViewModel.LicenseKey))
            {
                return null;
            }

            // An existing demo, whether running or expired, keeps its key, so ticking UseDemo
            // again does not start a new 90-day period.
            if (licenseState == LicenseKeyValidation.DemoExpired || licenseState == LicenseKeyValidation.ValidDemo)
            {
                return siteConfiguration.DemoKey;
            }
            // A new demo key is generated only when no demo has existed before and the user asks
            // for one.
            if (siteConfigurationViewModel.UseDemo)
            {
                return licenseKeyValidator.GenerateDemoKey();
            }

            return siteConfiguration.DemoKey;
        }

        /// <summary>
        /// True whenever a demo key exists, including an expired one.
        /// </summary>
        private bool HasDemoKey()
        {
            var licenseState = licenseKeyValidator.ValidateLicenseConfiguration();
            return licenseState == LicenseKeyValidation.ValidDemo || licenseState == LicenseKeyValidation.DemoExpired;
        }

        private string ine(string preferred, string fallback)
        {
            // Returns preferred unless it is null or empty, in which case it returns fallback.
            return string.IsNullOrEmpty(preferred) ? fallback : preferred;
        }
    }
}
