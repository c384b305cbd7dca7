/*
 * MVC action filter that blocks requests when the license is neither valid nor a running demo. It
 * caches the last validation result and time in the shared ApplicationState, and it builds the
 * rejection body with ApiErrorResponseFactory. The parameterless constructor resolves these from
 * StructureMap and the other accepts them directly.
 */
using System.Web.Mvc;
using ExchangeCloudConnector.Factories;
using StructureMap;

namespace ExchangeCloudConnector.Helpers
{
    public class RequireValidLicenseAttribute : ActionFilterAttribute
    {
        private ApplicationState applicationState;
        private readonly LicenseKeyValidator licenseKeyValidator;
        private readonly ApiErrorResponseFactory apiErrorResponseFactory;

        public RequireValidLicenseAttribute()
        {
            applicationState = ObjectFactory.GetInstance<ApplicationState>();
            apiErrorResponseFactory = ObjectFactory.GetInstance<ApiErrorResponseFactory>();
            licenseKeyValidator = ObjectFactory.GetInstance<LicenseKeyValidator>();
        }

        public RequireValidLicenseAttribute(ApplicationState applicationState, LicenseKeyValidator licenseKeyValidator, ApiErrorResponseFactory apiErrorResponseFactory)
        {
            this.applicationState = applicationState;
            this.licenseKeyValidator = licenseKeyValidator;
            this.apiErrorResponseFactory = apiErrorResponseFactory;
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var result = applicationState.LastLicenseValidationResult;
            var dateChecked = applicationState.LastLicenseValidationDate;

            // A cached Valid result is reused for one day. Any other cached result, including
            // ValidDemo, is revalidated on every request. The date is read only when the cached
            // result is Valid, and this method sets both values together.
            if(!result.HasValue || result != LicenseKeyValidation.Valid 
                || dateChecked.Value <= System.DateTime.Now.AddDays(-1.0))
            {
                var currentvalidity = licenseKeyValidator.ValidateLicenseConfiguration();

                if(currentvalidity != LicenseKeyValidation.Valid && currentvalidity != LicenseKeyValidation.ValidDemo)
                {
                    // Setting Result stops the action from running and returns the XML error
                    // instead. Only failing states reach BuildLicenseErrorResult, which throws on
                    // Valid or ValidDemo.
                    filterContext.Result = new MvcContrib.ActionResults.XmlResult(apiErrorResponseFactory.BuildLicenseErrorResult(currentvalidity));
                }

                // Both the time and the outcome are recorded, including failures, so a failing
                // license is checked again on the next request.
                applicationState.LastLicenseValidationDate = System.DateTime.Now;
                applicationState.LastLicenseValidationResult = currentvalidity;
            }
        }
    }
}
