/*
 * Turns any unhandled controller exception into an XML API error response. The exception is logged
 * with the request's room_id, and ApiErrorResponseFactory builds the response body from the
 * exception, route and action name. The exception is then marked handled, so MVC's default error
 * handling skips it.
 */
using System;
using System.Web.Mvc;
using ExchangeCloudConnector.Exceptions;
using ExchangeCloudConnector.Factories;
using Microsoft.Exchange.WebServices.Data;
using MvcContrib.ActionResults;
using StructureMap;

namespace ExchangeCloudConnector.Helpers
{
    public class ApiExceptionFilterAttribute : FilterAttribute, System.Web.Mvc.IExceptionFilter
    {
        private readonly ApiErrorResponseFactory apiErrorResponseFactory;
        private LoggerWrapper loggerWrapper;

        /// <summary>
        /// The parameterless form pulls both collaborators from the global ObjectFactory; the other
        /// constructor takes them directly.
        /// </summary>
        public ApiExceptionFilterAttribute()
        {
            apiErrorResponseFactory = ObjectFactory.GetInstance<ApiErrorResponseFactory>();
            loggerWrapper = ObjectFactory.GetInstance<LoggerWrapper>();
        }
        public ApiExceptionFilterAttribute(ApiErrorResponseFactory apiErrorResponseFactory, LoggerWrapper loggerWrapper)
        {
            this.apiErrorResponseFactory = apiErrorResponseFactory;
            this.loggerWrapper = loggerWrapper;
        }

        public void OnException(System.Web.Mvc.ExceptionContext filterContext)
        {
            var roomId = filterContext.RequestContext.HttpContext.Request.Params["room_id"];
            var baseMessage = "Caught exception in controller for request against room '" + roomId + "': " +
                              filterContext.Exception.Message;
            loggerWrapper.Error(baseMessage, filterContext.Exception);

            // Null when the matched route is not a UrlParameterRoute; that null is passed on to
            // the factory.
            var urlParameterRoute = filterContext.RouteData.Route as UrlParameterRoute;
            var response = apiErrorResponseFactory.BuildExceptionResponse(
                filterContext.Exception,
                urlParameterRoute,
                filterContext.RouteData.Values["action"] as string);

            filterContext.Result = new XmlResult(response);

            filterContext.ExceptionHandled = true;
            // Only an exception whose exact type is ServerBusyException gives 503. Subclasses and
            // every other exception give 200, with the error carried in the XML body.
            filterContext.HttpContext.Response.StatusCode = filterContext.Exception.GetType() ==
                                                            typeof (ServerBusyException)
                                                                ? 503
                                                                : 200;
        }
    }
}
