/*
 * Serves the admin pages for viewing and changing the connector's site settings, checking a
 * license key and testing an Exchange connection. The view model factory turns the current
 * SiteConfiguration into form data. On post, it merges the form back into a new configuration
 * object. That object is returned as a downloadable XML file and is not stored by this controller.
 * The connection test calls the tester's Configure first and then runs the individual checks on
 * the same tester instance.
 */
using System.Text;
using System.Web.Mvc;
using ExchangeCloudConnector.Config;
using ExchangeCloudConnector.Factories;
using ExchangeCloudConnector.Helpers;
using ExchangeCloudConnector.Models;

namespace ExchangeCloudConnector.Controllers
{
    public class AdminController : Controller
    {
        private readonly SiteConfiguration siteConfiguration;
        private readonly SiteConfigurationViewModelFactory siteConfigurationViewModelFactory;
        private readonly LicenseKeyValidator licenseKeyValidator;
        private readonly ExchangeConnectionTester exchangeConnectionTester;

        public AdminController(SiteConfiguration siteConfiguration, SiteConfigurationViewModelFactory siteConfigurationViewModelFactory,
            LicenseKeyValidator licenseKeyValidator, ExchangeConnectionTester exchangeConnectionTester)
        {
            this.siteConfiguration = siteConfiguration;
            this.siteConfigurationViewModelFactory = siteConfigurationViewModelFactory;
            this.licenseKeyValidator = licenseKeyValidator;
            this.exchangeConnectionTester = exchangeConnectionTester;
        }

        public ActionResult Configuration()
        {
            // The GET form is filled from the current configuration, including the derived license
            // description and the autodiscovery flag.
            return View(siteConfigurationViewModelFactory.Build(siteConfiguration));
        }

        [HttpPost]
        public ActionResult Configuration(SiteConfigurationViewModel siteConfigurationViewModel)
        {
            // The merge keeps current values for any field left blank on the form. The result is
            // only serialized for download, so the running siteConfiguration is not changed here.
            var updatedConfiguration = siteConfigurationViewModelFactory.MapFieldsToConfiguration(siteConfigurationViewModel,
                                                                                                  siteConfiguration);
            return File(Encoding.UTF8.GetBytes(updatedConfiguration.Serialize()), "text/xml", "Site.config");
        }

        public JsonResult ValidateLicenseKey(string licenseKey)
        {
            var result = "Not Valid";

            // An empty or null key short-circuits, so it is reported as not valid without reaching
            // the validator.
            if (!string.IsNullOrEmpty(licenseKey) && licenseKeyValidator.ValidateLicenseKey(licenseKey))
            {
                result = "Valid"; 
            }

            // The JSON body is shaped like {"result":"Valid"}. GET is allowed so the form can
            // check a key with a simple query.
            return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet, Data = new { result } };

        }

        public ActionResult TestConnection(ConnectionInfo connectionInfo)
        {
            // Configure must run before either test, since both tests run against the connection
            // details set here.
            exchangeConnectionTester.Configure(connectionInfo);
            // Autodiscovery is tested only when it is enabled; if it fails, the method returns
            // early and the data request is never tried.
            if (connectionInfo.EnableAutoDiscovery && !exchangeConnectionTester.TestAutodiscovery())
            {
                return Json(new { success = false, errorMessage = "Autodiscovery failed." }, JsonRequestBehavior.AllowGet);
            }
            if (exchangeConnectionTester.TestSimpleRequest())
            {
                return Json(new { success = true }, JsonRequestBehavior.AllowGet);
            }
            return Json(new { success = false, errorMessage = "Request for data failed." }, JsonRequestBehavior.AllowGet);
        }
    }
}
