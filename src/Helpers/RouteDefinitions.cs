/*
 * Registers the application's routes. Commands on the "api" path are dispatched by the value of
 * the "command" request parameter through UrlParameterRoute, followed by admin and conventional
 * MVC routes.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace ExchangeCloudConnector.Helpers
{
    public static class RouteDefinitions
    {
        public static void MapUrlParameterRoute(this RouteCollection routes,string url, string urlParameter, string urlValue, object routeDef)
        {
            routes.Add(new UrlParameterRoute(url, urlParameter, urlValue){ Defaults = new RouteValueDictionary(routeDef)});
        }

        public static void AddRoutes(RouteCollection routes)
        {
            // Requests for ".axd" handler resources bypass routing.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapUrlParameterRoute("api", "command", "about_connector", new {controller = "Api", action = "About"});
            routes.MapUrlParameterRoute("api", "command", "get_bookings", new {controller = "Api", action = "Bookings"});
            routes.MapUrlParameterRoute("api", "command", "add_booking", new { controller = "Api", action = "AddBooking"});
            routes.MapUrlParameterRoute("api", "command", "edit_booking", new { controller = "Api", action = "EditBooking" });
            routes.MapUrlParameterRoute("api", "command", "delete_booking", new { controller = "Api", action = "DeleteBooking" });
            // Routes are tried in the order they are added, so this "*" route only catches "api"
            // requests whose command matched none of the routes above, including requests with no
            // command.
            routes.MapUrlParameterRoute("api", "command", "*", new {controller = "ApiError", action = "NotFound"});

            routes.MapRoute("Administration", "admin", new { controller="Admin", action="Configuration"});
            routes.MapRoute("NotFound", "Error/NotFound", new { controller = "ApiError", action = "NotFound", queryParameter = UrlParameter.Optional });
            // The conventional pattern is registered last, and an empty path falls to the admin
            // configuration page through its defaults.
            routes.MapRoute( "Default", "{controller}/{action}/{id}", new { controller = "Admin", action = "Configuration", id = UrlParameter.Optional });
        }
    }
}
