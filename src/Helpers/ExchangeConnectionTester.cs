/*
 * Checks whether a set of connection settings can reach Exchange. Configure must be called first:
 * it builds an ExchangeService with the given credentials and tracing, and with a fixed EWS URL
 * unless autodiscovery is enabled. TestAutodiscovery and TestSimpleRequest then report success as
 * a bool and log failures instead of throwing.
 */
using System;
using ExchangeCloudConnector.Config;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Helpers
{
    public class ExchangeConnectionTester
    {
        private ExchangeService exchangeService;
        private ConnectionInfo connectionInfo;

        private readonly LoggerWrapper loggerWrapper;

        public ExchangeConnectionTester(LoggerWrapper loggerWrapper)
        {
            this.loggerWrapper = loggerWrapper;
        }

        public virtual void Configure(ConnectionInfo connectionInfo)
        {
            this.connectionInfo = connectionInfo;
            // Requests the Exchange2007_SP1 schema; with TraceEnabled set, EWS trace output goes
            // to the TraceListener.
            this.exchangeService = new ExchangeService(ExchangeVersion.Exchange2007_SP1) {Credentials = new WebCredentials(connectionInfo.Username, connectionInfo.Password)};
            this.exchangeService.TraceEnabled = true;
            this.exchangeService.TraceListener = new TraceListener(true);

            if (!connectionInfo.EnableAutoDiscovery)
            {
                this.exchangeService.Url = new Uri(connectionInfo.EwsServerUrl);
            }
        }

        public virtual bool TestAutodiscovery()
        {
            try
            {
                // Redirections are followed only to absolute https targets, as decided by
                // IsHttpsRedirection.
                exchangeService.AutodiscoverUrl(connectionInfo.Username, IsHttpsRedirection);
            }
            catch (AutodiscoverRemoteException apiEx)
            {
                // A remote autodiscover error is logged but not returned as a failure. The result
                // then rests on the URL check below, so a URL set earlier by Configure can still
                // count as success.
                var err = apiEx.Error;
                loggerWrapper.Error("Autodiscovery failed: " + err.Message +
                    " Error Code: " + err.ErrorCode +
                    " Debug: " + err.DebugData, apiEx);
            }
            catch (Exception ex)
            {
                loggerWrapper.Error("An unexpected error occured during auto discovery test: " + ex.Message, ex);
                return false;
            }
            // True only when the service ended up with a non-empty URL.
            return exchangeService.Url != null && !string.IsNullOrEmpty(exchangeService.Url.AbsoluteUri);
        }

        private static bool IsHttpsRedirection(string redirectionUrl)
        {
            Uri redirectionUri;
            return Uri.TryCreate(redirectionUrl, UriKind.Absolute, out redirectionUri) &&
                   redirectionUri.Scheme == Uri.UriSchemeHttps;
        }

        public virtual bool TestSimpleRequest()
        {
            try
            {
                // Success only means the Calendar folder search ran without throwing. Asking for
                // at most ten ids keeps the call small, and the count found is just logged.
                var folderView = new FolderView(10) { PropertySet = PropertySet.IdOnly };
                var results = exchangeService.FindFolders(WellKnownFolderName.Calendar, folderView);
                loggerWrapper.Info(string.Format("Succesfully authenticated with Exchange Service: Found {0} calendars/folders", results.TotalCount));
                //checking if we can get the first 10 calendars, regardless of how many we actually find.
                return true;
            }
            catch (Exception ex)
            {
                loggerWrapper.Error("Failure occurred while verifying account", ex);
                return false;
            }
        }
    }
}
