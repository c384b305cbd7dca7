/*
 * Boots the MVC site: the dependency container starts first, then areas, the injection context,
 * global filters, and finally routes together with the container-backed controller factory and the
 * custom model binders.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using ExchangeCloudConnector.Config;
using ExchangeCloudConnector.Helpers;
using StructureMap;

namespace ExchangeCloudConnector
{
    public class MvcApplication : HttpApplication
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }

        public static void RegisterRoutes(RouteCollection routes)
        {
            RouteDefinitions.AddRoutes(routes);
            ControllerBuilder.Current.SetControllerFactory(new StructureMapControllerFactory());
            // Resolved from ObjectFactory, so the container must already be set up;
            // Application_Start calls StructuremapMvc.Start before RegisterRoutes for this reason.
            var modelBindings = ObjectFactory.GetInstance<ModelBinderDefinitions>();
            modelBindings.DefineBindings();
        }

        protected void Application_Start()
        {
            App_Start.StructuremapMvc.Start();
            AreaRegistration.RegisterAllAreas();
            InjectionContextConfigurator.SetupContext(false);
	
            RegisterGlobalFilters(GlobalFilters.Filters);
            RegisterRoutes(RouteTable.Routes);
        }
    }
}
