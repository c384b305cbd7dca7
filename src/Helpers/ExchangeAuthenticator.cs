/*
 * Prepares the Exchange service endpoint before calls: a configured EWS URL is used directly;
 * otherwise the URL is found once by autodiscovery and cached in the shared application state for
 * later calls.
 */
using ExchangeCloudConnector.Config;
using ExchangeCloudConnector.Exceptions;

namespace ExchangeCloudConnector.Helpers
{
    public class ExchangeAuthenticator
    {
        private readonly IExchangeService exchangeService;
        private readonly ApplicationState applicationState;
        private readonly SiteConfiguration siteConfiguration;

        public ExchangeAuthenticator(
            IExchangeService exchangeService,
            ApplicationState applicationState,
            SiteConfiguration siteConfiguration
        )
        {
            this.exchangeService = exchangeService;
            this.applicationState = applicationState;
            this.siteConfiguration = siteConfiguration;
        }

        public virtual void EnsureAuthenticated()
        {
            if (!applicationState.AutoDiscoverCompleted)
            {
                if (!string.IsNullOrEmpty(siteConfiguration.EwsServerUrl))
                {
                    // The configured URL is applied on every call and AutoDiscoverCompleted stays
                    // false, so autodiscovery never runs while a URL is configured.
                    exchangeService.SetEwsServerUrl(siteConfiguration.EwsServerUrl);
                    return;
                }

                try
                {
                    exchangeService.AutoDiscoverUrl();
                    applicationState.EwsUrl = exchangeService.EwsUrl;
                }
                catch (Microsoft.Exchange.WebServices.Data.AutodiscoverLocalException e)
                {
                    throw new CalendarAccessException("Auto Discovery Failed. (" + e.Message + ") This is likely caused by an invalid username or password for user: " + siteConfiguration.UserName, e);
                }
                
                // Set only after autodiscovery succeeded; an exception other than
                // AutodiscoverLocalException propagates and leaves the flag false, so the next
                // call tries again.
                applicationState.AutoDiscoverCompleted = true;
            }
            else
            {
                // Copies the cached URL onto this service instance, which may be one that never
                // ran autodiscovery itself.
                exchangeService.EwsUrl = applicationState.EwsUrl;
            }
        }
    }
}
