/*
 * Returns fixed XML error replies built by ApiErrorResponseFactory: Unknown gives the
 * unknown-error reply and NotFound gives the command-not-found reply. Neither action reads request
 * data or carries filter attributes.
 */
using System.Web.Mvc;
using ExchangeCloudConnector.Factories;
using MvcContrib.ActionResults;

namespace ExchangeCloudConnector.Controllers
{
    public class ApiErrorController : Controller
    {
        private readonly ApiErrorResponseFactory apiErrorResponseFactory;

        public ApiErrorController(ApiErrorResponseFactory apiErrorResponseFactory)
        {
            this.apiErrorResponseFactory = apiErrorResponseFactory;
        }

        public ActionResult Unknown()
        {
            return new XmlResult(apiErrorResponseFactory.BuildUnknownErrorResponse());
        }

        public ActionResult NotFound()
        {
            return new XmlResult(apiErrorResponseFactory.BuildCommandNotFoundErrorResponse());
        }
    }
}
