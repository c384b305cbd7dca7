/*
 * Prepares the Exchange connection before an action runs. It makes sure the service is
 * authenticated. When the site configuration enables application impersonation, it also points the
 * service at the room mailbox named by the action's command request.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web.Mvc;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Config;
using Microsoft.Exchange.WebServices.Data;
using StructureMap;

namespace ExchangeCloudConnector.Helpers
{
    public class ExchangeAccessAttribute : ActionFilterAttribute
    {
        private IContainer context;
        private SiteConfiguration siteConfiguration;

        public ExchangeAccessAttribute()
        {
            context = ObjectFactory.GetInstance<IContainer>();
            siteConfiguration = ObjectFactory.GetInstance<SiteConfiguration>();
        }

        public ExchangeAccessAttribute(IContainer context, SiteConfiguration siteConfiguration)
        {
            this.context = context;
            this.siteConfiguration = siteConfiguration;
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            context.GetInstance<ExchangeAuthenticator>().EnsureAuthenticated();

            if (siteConfiguration.EnableApplicationImpersonation)
            {
                var exchangeService = context.GetInstance<IExchangeService>();

                // Only the first ICommandRequest argument is used, and its RoomId must be an SMTP
                // address. If no such argument exists, no impersonation is set.
                foreach (var commandRequest in filterContext.ActionParameters.Where(actionParameter => actionParameter.Value is ICommandRequest)
                    .Select(actionParameter => actionParameter.Value as ICommandRequest))
                {
                    exchangeService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress,
                                                                                commandRequest.RoomId);
                    // The X-AnchorMailbox header carries the same mailbox, so Exchange routes the
                    // request to the impersonated room's mailbox.
                    exchangeService.HttpHeaders["X-AnchorMailbox"] = commandRequest.RoomId;

                    break;
                }
            }
            
            base.OnActionExecuting(filterContext);
        }
    }
}
