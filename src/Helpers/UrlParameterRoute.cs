/*
 * Matches a request by its exact path and by the value of one request parameter, not by URL
 * segments.
 */
using System.Web;
using System.Web.Routing;
using System.Web.Mvc;

namespace ExchangeCloudConnector.Helpers
{
    /// <summary>
    /// Adds support for url routing based off of key-value pairs that appear in the url's query string or in the form portion of the request
    /// </summary>
    public class UrlParameterRoute : Route
    {
        private readonly string url;
        private readonly string urlKey;
        private readonly string urlValue;

        public string UrlKey
        {
            get { return urlKey; }
        }
        
        public string UrlValue
        {
            get { return urlValue; }
        }

        public UrlParameterRoute(string url, string urlKey, string urlValue) : this(url, urlKey, urlValue, new MvcRouteHandler())
        {}

        public UrlParameterRoute(string url, string urlKey, string urlValue, IRouteHandler routeHandler) : base(url, null, routeHandler)
        {
            this.url = url;
            this.urlKey = urlKey;
            this.urlValue = urlValue;
        }

        public override RouteData GetRouteData(HttpContextBase httpContext)
        {
            // HttpRequestBase.Params merges the query string, form, cookies and server variables,
            // so the key may come from any of them. This local value hides the field of the same
            // name.
            string urlValue = httpContext.Request.Params[urlKey];
            string path = httpContext.Request.Path;
            // The leading slash is dropped, so "/api" becomes "api" and "/" becomes "". The
            // comparison with url is exact and case-sensitive.
            if(path != null) path = (path.Length == 1 ? "" : path.Substring(1, path.Length - 1));
            RouteData routeData = null;

            if (url == path)
            {
                // A configured value of "*" matches any parameter value, including a missing one.
                if (urlValue == this.urlValue || this.urlValue == "*")
                {
                    routeData = new RouteData(this, RouteHandler);
                    if (Defaults != null)
                    {
                        // The route defaults, such as controller and action, are copied in as
                        // route values because this route has no URL segments to supply them.
                        foreach (var d in Defaults)
                        {
                            routeData.Values[d.Key] = d.Value;
                        }
                    }
                }
            }
            return (routeData);
        }
    }
}
