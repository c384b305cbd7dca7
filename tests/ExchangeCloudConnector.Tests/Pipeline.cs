using System.IO;
using System.Xml.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Config;
using ExchangeCloudConnector.Helpers;
using StructureMap;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExchangeCloudConnector.Tests
{
    /// <summary>
    /// Joins the connector as Application_Start does (container, routes, controller factory, model
    /// binders), with thread scoping for running without a web host and one settings object that the
    /// tests change, then sends requests through MvcHandler.
    /// </summary>
    public static class Pipeline
    {
        public static readonly SiteConfiguration Config = new SiteConfiguration();
        private static readonly RouteCollection Routes = new RouteCollection();

        static Pipeline()
        {
            // Where a web host would say where the application lives.
            System.AppDomain.CurrentDomain.SetData(".appVPath", "/");
            System.AppDomain.CurrentDomain.SetData(".appPath", System.AppDomain.CurrentDomain.BaseDirectory);
            App_Start.StructuremapMvc.Start();
            InjectionContextConfigurator.SetupContext(true);
            ObjectFactory.Configure(c => c.For<SiteConfiguration>().Use(() => Config));
            MvcHandler.DisableMvcResponseHeader = true;
            MvcApplication.RegisterGlobalFilters(GlobalFilters.Filters);
            MvcApplication.RegisterRoutes(Routes);
            ControllerBuilder.Current.SetControllerFactory(new ControllerFactory());
        }

        /// <summary>
        /// Without a web host MVC cannot list the application's assemblies to find a controller
        /// type; the factory's own instance creation is left as it is.
        /// </summary>
        private class ControllerFactory : StructureMapControllerFactory
        {
            protected override System.Type GetControllerType(RequestContext requestContext, string controllerName)
            {
                return typeof(MvcApplication).Assembly.GetType("ExchangeCloudConnector.Controllers." + controllerName + "Controller");
            }
        }

        public static readonly XNamespace Kwe = ResultBase.RESULT_NAMESPACE_URI;
        public static readonly XNamespace Rb = ResultBase.BOOKING_NAMESPACE_URI;
        public const string EwsUrl = "https://ews.example.com/EWS/Exchange.asmx";

        /// <summary>Settings as the admin page writes them: a service mailbox and the program's own demo.</summary>
        public static void UseDemo(bool impersonation = true)
        {
            Config.UserName = "svc@example.com";
            Config.Password = "secret";
            Config.EwsServerUrl = EwsUrl;
            Config.EnableApplicationImpersonation = impersonation;
            Config.DemoKey = ObjectFactory.GetInstance<LicenseKeyValidator>().GenerateDemoKey();
        }

        /// <summary>A demo key whose 90 days are over.</summary>
        public static string ExpiredDemoKey()
        {
            return new EncryptionHelper().Encrypt(System.DateTime.Today.AddDays(-91).ToString("MMddyyyy"));
        }

        public static XElement Api(string query)
        {
            return XElement.Parse(Get("api", query));
        }

        /// <summary>The result code, and the booking namespace's one after a slash where it has one.</summary>
        public static string Codes(XElement result)
        {
            var bookingCode = result.Element(Rb + "result_code");
            return result.Element(Kwe + "result_code").Value + (bookingCode == null || bookingCode.IsEmpty ? "" : "/" + bookingCode.Value);
        }

        public static HttpContext Context(string path, string query, TextWriter output)
        {
            return new HttpContext(new System.Web.Hosting.SimpleWorkerRequest(path, query, output));
        }

        public static string Get(string path, string query = "")
        {
            var output = new StringWriter();
            var context = Context(path, query, output);
            HttpContext.Current = context;
            try
            {
                var wrapper = new HttpContextWrapper(context);
                IHttpHandler handler = new MvcHandler(new RequestContext(wrapper, Routes.GetRouteData(wrapper)));
                handler.ProcessRequest(context);
                context.Response.Flush();
                return output.ToString();
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
