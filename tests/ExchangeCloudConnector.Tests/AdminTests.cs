/*
 * Exercises the admin side of the connector: the configuration page and form post, the licence-key
 * and connection checks, the licence validator, and the mapping from form to settings. Each test
 * gets an AdminController from the container after Pipeline.UseDemo has reset the shared settings,
 * so a service mailbox and a demo started today are in place unless the test changes them. The
 * controller reads that settings object, so a test can edit Pipeline.Config and call the
 * controller again to see the effect. The last two tests instead build the validator and the
 * view-model factory over their own settings object.
 */
using System;
using System.Text;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using ExchangeCloudConnector.Config;
using ExchangeCloudConnector.Controllers;
using ExchangeCloudConnector.Factories;
using ExchangeCloudConnector.Helpers;
using ExchangeCloudConnector.Models;
using StructureMap;
using Xunit;

namespace ExchangeCloudConnector.Tests
{
    public class AdminTests
    {
        private readonly AdminController admin;

        /// <summary>
        /// xUnit builds a new instance for every test, so this reset runs before each one. The
        /// controller is resolved after the reset and reads the settings object that Pipeline
        /// registered in the container.
        /// </summary>
        public AdminTests()
        {
            Pipeline.UseDemo();
            admin = ObjectFactory.GetInstance<AdminController>();
        }

        /// <summary>
        /// Serializes the payload of the action's JsonResult, so assertions compare exact JSON
        /// text, property order included. An action that returns anything else fails here with an
        /// InvalidCastException.
        /// </summary>
        private static string Json(ActionResult result)
        {
            return new JavaScriptSerializer().Serialize(((JsonResult)result).Data);
        }

        /// <summary>
        /// The GET action builds the view model from the current settings, so calling it again
        /// after a settings change shows the new state.
        /// </summary>
        private SiteConfigurationViewModel Page()
        {
            return (SiteConfigurationViewModel)((ViewResult)admin.Configuration()).Model;
        }

        [Fact]
        public void ConfigurationPageShowsTheServiceUserAndLicenceState()
        {
            // The demo key made today by UseDemo shows all 90 days remaining.
            var page = Page();
            Assert.Equal("svc@example.com", page.CurrentServiceUser);
            Assert.Equal("Demo -- 90 days remaining", page.CurrentLicenseKey);
            Assert.Equal("5.1.1", page.CurrentVersion);

            // With no demo key and no licence key the page says Unlicensed; a key dated 91 days
            // back shows as expired.
            Pipeline.Config.DemoKey = null;
            Assert.Equal("Unlicensed", Page().CurrentLicenseKey);
            Pipeline.Config.DemoKey = Pipeline.ExpiredDemoKey();
            Assert.Equal("Demo -- Expired", Page().CurrentLicenseKey);
        }

        [Fact]
        public void PostingTheFormDownloadsSiteConfigWithTheEncryptedPasswordAndADemoKey()
        {
            // Cleared so that the posted UseDemo starts a new demo; the mapping test below shows
            // that an existing demo key is kept instead.
            Pipeline.Config.DemoKey = null;
            var file = (FileContentResult)admin.Configuration(new SiteConfigurationViewModel
            {
                Username = "svc2@example.com", Password = "n3w", UseDemo = true, EwsServerUrl = Pipeline.EwsUrl, EnableApplicationImpersonation = true
            });

            Assert.Equal("Site.config", file.FileDownloadName);
            Assert.Equal("text/xml", file.ContentType);
            var config = XElement.Parse(Encoding.UTF8.GetString(file.FileContents));
            Assert.Equal("siteConfiguration", config.Name.LocalName);
            Assert.Equal("svc2@example.com", config.Attribute("username").Value);
            Assert.NotEqual("n3w", config.Attribute("password").Value);
            // The password is written encrypted with EncryptionHelper and decrypts back to the
            // posted value.
            Assert.Equal("n3w", new EncryptionHelper().Decrypt(config.Attribute("password").Value));
            // A demo key is today's date as MMddyyyy, encrypted; decrypting it gives that text
            // back.
            Assert.Equal(DateTime.Today.ToString("MMddyyyy"), new EncryptionHelper().Decrypt(config.Attribute("demoKey").Value));
            Assert.Equal(Pipeline.EwsUrl, config.Attribute("ewsServerUrl").Value);
        }

        [Fact]
        public void ValidateLicenseKeyRefusesEmptyAndUnknownKeys()
        {
            // An empty key and a key shaped like a licence key but unknown both get the same Not
            // Valid answer.
            Assert.Equal("{\"result\":\"Not Valid\"}", Json(admin.ValidateLicenseKey("")));
            Assert.Equal("{\"result\":\"Not Valid\"}", Json(admin.ValidateLicenseKey("ABCDE-FGHIJ-KLMNO-PQRST")));
        }

        [Fact]
        public void TestConnectionReportsWhatFailed()
        {
            // Good credentials succeed either way the server is found: from a given EWS URL or by
            // autodiscovery from the user's address.
            Assert.Equal("{\"success\":true}", Json(admin.TestConnection(new ConnectionInfo { Username = "svc@example.com", Password = "secret", EwsServerUrl = Pipeline.EwsUrl })));
            Assert.Equal("{\"success\":true}", Json(admin.TestConnection(new ConnectionInfo { Username = "svc@example.com", Password = "secret", EnableAutoDiscovery = true })));
            // On failure the JSON gains errorMessage after success; an empty password makes the
            // data request fail.
            Assert.Equal("{\"success\":false,\"errorMessage\":\"Request for data failed.\"}",
                Json(admin.TestConnection(new ConnectionInfo { Username = "svc@example.com", Password = "", EwsServerUrl = Pipeline.EwsUrl })));
            // A user name with no domain part makes autodiscovery fail, and the message says so.
            Assert.Equal("{\"success\":false,\"errorMessage\":\"Autodiscovery failed.\"}",
                Json(admin.TestConnection(new ConnectionInfo { Username = "svc", Password = "secret", EnableAutoDiscovery = true })));
        }

        [Fact]
        public void LicenceConfigurationIsValidOnlyForARunningDemo()
        {
            var config = new SiteConfiguration();
            // Uses its own settings object, so the shared Pipeline settings are not touched.
            var validator = new LicenseKeyValidator(config, new EncryptionHelper());

            // No demo key and no licence key give Invalid.
            Assert.Equal(LicenseKeyValidation.Invalid, validator.ValidateLicenseConfiguration());
            config.DemoKey = validator.GenerateDemoKey();
            Assert.Equal(LicenseKeyValidation.ValidDemo, validator.ValidateLicenseConfiguration());
            // A value that is not a demo key gives Invalid, not DemoExpired.
            config.DemoKey = "not a demo key";
            Assert.Equal(LicenseKeyValidation.Invalid, validator.ValidateLicenseConfiguration());
            config.DemoKey = Pipeline.ExpiredDemoKey();
            Assert.Equal(LicenseKeyValidation.DemoExpired, validator.ValidateLicenseConfiguration());
            // Adding the unknown licence key does not replace the expired demo, so the answer
            // stays DemoExpired.
            config.LicenseKey = "ABCDE-FGHIJ-KLMNO-PQRST";
            Assert.Equal(LicenseKeyValidation.DemoExpired, validator.ValidateLicenseConfiguration());
        }

        [Fact]
        public void MappingTheFormKeepsCurrentValuesAndStartsADemoOnlyOnce()
        {
            var current = new SiteConfiguration { UserName = "svc@example.com", Password = "secret", EwsServerUrl = Pipeline.EwsUrl };
            // The validator reads the same current settings that the mapping is given.
            var factory = new SiteConfigurationViewModelFactory(new LicenseKeyValidator(current, new EncryptionHelper()));

            // The form sets only UseDemo, and each field it leaves blank (user, password, server
            // URL) keeps its current value.
            var mapped = factory.MapFieldsToConfiguration(new SiteConfigurationViewModel { UseDemo = true }, current);
            Assert.Equal("svc@example.com", mapped.UserName);
            Assert.Equal("secret", mapped.Password);
            Assert.Equal(Pipeline.EwsUrl, mapped.EwsServerUrl);
            // The new demo key decodes to a start date of today.
            Assert.Equal(DateTime.Today, new LicenseKeyValidator(mapped, new EncryptionHelper()).GetDemoStartDate());
            // Without UseDemo and with no existing demo, no key is made.
            Assert.Null(factory.MapFieldsToConfiguration(new SiteConfigurationViewModel(), current).DemoKey);

            // Once a demo key exists, even an expired one, UseDemo keeps it, so a demo can be
            // started only once.
            current.DemoKey = Pipeline.ExpiredDemoKey();
            Assert.Equal(current.DemoKey, factory.MapFieldsToConfiguration(new SiteConfigurationViewModel { UseDemo = true }, current).DemoKey);
            // With autodiscovery on, the server URL becomes empty even when the form supplies one.
            Assert.Equal("", factory.MapFieldsToConfiguration(new SiteConfigurationViewModel { EnableAutodiscovery = true, EwsServerUrl = "https://other" }, current).EwsServerUrl);
        }
    }
}
