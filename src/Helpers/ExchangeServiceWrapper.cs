/*
 * Adapts the EWS ExchangeService to IExchangeService and captures its protocol traces. When
 * tracing is enabled in the site configuration at construction, the service writes trace messages
 * into an in-memory TraceListener. Each operation runs inside WithTracing, which writes the
 * buffered messages to the "tracingLogger" NLog logger after a failure, and after a success only
 * when full capture is configured. Search results are wrapped in AppointmentWrapper objects, and
 * search failures are rethrown as CalendarAccessException.
 */
using System;
using System.Collections.Generic;
using ExchangeCloudConnector.Config;
using ExchangeCloudConnector.Exceptions;
using ExchangeCloudConnector.Models;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Helpers
{
    class ExchangeServiceWrapper : IExchangeService 
    {
        private readonly ExchangeService exchangeService;
        private readonly SiteConfiguration siteConfiguration;
        private readonly TraceListener traceListener;

        public ExchangeServiceWrapper(ExchangeService exchangeService, SiteConfiguration siteConfiguration)
        {
            this.exchangeService = exchangeService;
            this.siteConfiguration = siteConfiguration;
            // One listener per wrapper; it buffers messages until Flush.
            this.traceListener = new TraceListener();
            // The setting is read only here, so changing it later has no effect on an existing
            // wrapper.
            this.enableTracingIfConfigured();
        }

        public IEnumerable<AppointmentWrapper> FindAppointments(FolderId folderId, CalendarView calendarView)
        {
            IEnumerable<AppointmentWrapper> appointments = null;
            try
            {
                
                this.WithTracing(() =>
                    {
                        // Map is lazy, so the wrappers are created when the caller enumerates,
                        // outside the tracing and the exception handling.
                        appointments = exchangeService.FindAppointments(folderId, calendarView).Map(x => new AppointmentWrapper(x));    
                    });
                
                return appointments;
            }
            catch (Exception e)
            {
                // Any failure is rethrown as CalendarAccessException with the same message.
                throw new CalendarAccessException(e.Message, e);
            }
        }

        public IEnumerable<AppointmentWrapper> FindAppointments(FolderId folderId, ItemView itemView, SearchFilter filter)
        {
            try
            {
                IEnumerable<AppointmentWrapper> appointments = null;
                this.WithTracing(() =>
                    {
                        // Each found item is cast to Appointment, so the view and filter must
                        // match only appointments.
                        appointments = exchangeService.FindItems(folderId, filter, itemView).Map(x => new AppointmentWrapper((Appointment)x));    
                    });
                
                return appointments;
            }
            catch (Exception e)
            {
                throw new CalendarAccessException(e.Message, e);
            }
        }

        public void LoadServiceObject(ServiceObject serviceObject, IEnumerable<PropertyDefinitionBase> additionalProperties = null)
        {
            this.WithTracing(() =>
                {
                    // Requests the first-class properties plus the extras, with the body returned
                    // as plain text instead of HTML.
                    serviceObject.Load(new PropertySet(BasePropertySet.FirstClassProperties, additionalProperties)
                    {
                        RequestedBodyType = BodyType.Text
                    });
                });
        }

        public void AutoDiscoverUrl()
        {
            try
            {
                // Uses the configured user name and follows a redirection only when
                // IsHttpsRedirection approves it.
                exchangeService.AutodiscoverUrl(siteConfiguration.UserName, IsHttpsRedirection);
            }
            finally
            {
                // Flushed whether or not autodiscovery succeeded, regardless of the full-capture
                // setting.
                this.traceListener.Flush();
            }
        }

        private static bool IsHttpsRedirection(string redirectionUrl)
        {
            Uri redirectionUri;
            // Accepts only absolute URLs with the https scheme, compared without regard to case;
            // relative or unparseable URLs are refused.
            return Uri.TryCreate(redirectionUrl, UriKind.Absolute, out redirectionUri)
                && string.Equals(redirectionUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
        }

        private void enableTracingIfConfigured()
        {
            if (siteConfiguration.EnableExchangeTracing)
            {
                exchangeService.TraceEnabled = true;
                exchangeService.TraceEnablePrettyPrinting = true;
                // Captures EWS and autodiscover requests and responses with their HTTP headers,
                // plus debug messages.
                exchangeService.TraceFlags = TraceFlags.EwsRequest | TraceFlags.EwsResponse | TraceFlags.EwsResponseHttpHeaders | TraceFlags.AutodiscoverRequest | TraceFlags.AutodiscoverResponse | TraceFlags.AutodiscoverConfiguration | TraceFlags.DebugMessage | TraceFlags.AutodiscoverResponseHttpHeaders | TraceFlags.EwsRequestHttpHeaders;
                exchangeService.TraceListener = this.traceListener;
            }
        }

        private void disableTracing()
        {
            if (exchangeService.TraceEnabled)
            {
                exchangeService.TraceEnabled = false;
                exchangeService.TraceListener = null;    
            }
        }

        public NameResolutionCollection ResolveName(string name, ResolveNameSearchLocation resolveNameSearchLocation, bool returnContactDetails)
        {
            NameResolutionCollection collection = null;
            this.WithTracing( () =>
                {
                    collection = exchangeService.ResolveName(name, resolveNameSearchLocation, returnContactDetails);
                });
            
            return collection;
        }

        public void LoadAppointment(AppointmentWrapper appointmentWrapper, IEnumerable<PropertyDefinitionBase> additionalProperties)
        {
            this.WithTracing( () =>
                {
                    // This nested call has its own WithTracing, so a failure flushes the buffer
                    // there and the outer flush finds it empty.
                    this.LoadServiceObject(appointmentWrapper.ConcreteAppointment, additionalProperties);
                    // Runs after the load so it sees the newly fetched values.
                    appointmentWrapper.LoadWrappedProperties();
                });
        }

        public AppointmentWrapper BindAppointment(ItemId itemId)
        {
            Appointment result = null;
            this.WithTracing( () =>
                {
                    result = Appointment.Bind(exchangeService, itemId);
                });

            // Bind fetches the item by id from the server; its exceptions propagate unchanged,
            // unlike those of the search methods.
            return new AppointmentWrapper(result);
        }

        public virtual void SetEwsServerUrl(string ewsServerUrl)
        {
            // A string that is not a valid absolute URI throws UriFormatException here.
            exchangeService.Url = new Uri(ewsServerUrl);
        }

        public virtual Uri EwsUrl
        {
            get { return exchangeService.Url; }
            set { exchangeService.Url = value; }
        }

        public virtual ImpersonatedUserId ImpersonatedUserId
        {
            get { return exchangeService.ImpersonatedUserId; }
            set { exchangeService.ImpersonatedUserId = value; }
        }


        public IDictionary<string, string> HttpHeaders
        {
            get { return exchangeService.HttpHeaders; }
        }

        void WithTracing(Action func)
        {
            try
            {
                func();

                // On success the buffer is flushed only with full capture on; otherwise messages
                // accumulate until the next failure or autodiscovery.
                if (siteConfiguration.EnableExchangeTracingFullCapture)
                {
                    this.traceListener.Flush();
                }
            }
            catch (Exception)
            {
                // The buffered trace leading up to the failure is logged before the exception is
                // rethrown with its stack intact.
                this.traceListener.Flush();
                throw;
            }
        }
    }

    /// <summary>
    /// Buffers EWS trace messages in memory and writes them to NLog at Info level when flushed.
    /// </summary>
    class TraceListener : ITraceListener 
    {
        private readonly bool autoFlush;
        private readonly NLog.Logger logger = NLog.LogManager.GetLogger("tracingLogger");
        readonly System.Collections.ObjectModel.Collection<string> tracingQueue = new System.Collections.ObjectModel.Collection<string>();
        
        public TraceListener(bool autoFlush)
        {
            this.autoFlush = autoFlush;
        }

        public TraceListener()
        {
            this.autoFlush = false;
        }

        public void Trace(string traceType, string traceMessage)
        {
            // Each entry is the trace type, a newline, then the message.
            tracingQueue.Add(traceType + ":" + System.Environment.NewLine + traceMessage);

            if (this.autoFlush)
            {
                this.Flush();
            }
        }

        /// <summary>
        /// Synchronized locks on the listener instance, so Flush and Clear never run at once on the
        /// same listener.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void Flush()
        {
            // Messages are logged in arrival order, then the buffer is emptied.
            this.tracingQueue.Each(message => logger.Info(message));
            this.tracingQueue.Clear();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void Clear()
        {
            this.tracingQueue.Clear();
        }
    }
}
