/*
 * Prepares the Exchange Web Services query for a room's bookings in a given time window.
 * BuildAppointmentsRequest pairs a CalendarView with the calendar folder to search. That view asks
 * for first-class properties plus three extended properties from ExchangeDatasource. The folder
 * depends on the impersonation setting: with impersonation it is the service's own Calendar, and
 * otherwise the room id is resolved to a mailbox address.
 */
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Config;
using ExchangeCloudConnector.Helpers;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Factories
{
    public class ExchangeRequestBuilder
    {
        private readonly ExchangeNameResolver exchangeNameResolver;
        private readonly SiteConfiguration siteConfiguration;

        public ExchangeRequestBuilder(ExchangeNameResolver exchangeNameResolver, SiteConfiguration siteConfiguration)
        {
            this.exchangeNameResolver = exchangeNameResolver;
            this.siteConfiguration = siteConfiguration;
        }

        public virtual ExchangeRequest BuildAppointmentsRequest(GetBookingsRequest bookingsRequest)
        {
            var request = new ExchangeRequest
                              {
                                  CalendarView = new CalendarView(bookingsRequest.StartTime.Value, bookingsRequest.EndTime.Value)
                                                     {
                                                         Traversal = ItemTraversal.Shallow, 
                                                         PropertySet = new PropertySet(BasePropertySet.FirstClassProperties, new PropertyDefinitionBase[] 
                                                                                                                  {
                                                                                                                      ExchangeDatasource.ExtendedHostNameProperty,
                                                                                                                      ExchangeDatasource.ExtendedMeetingStartedProperty,
                                                                                                                      ExchangeDatasource.ExtendedImpromptuProperty
                                                                                                                  })
                                                     },
                                  
                                  FolderId = BuildFolderId(bookingsRequest)
                              };

            return request;
            
        }

        private FolderId BuildFolderId(GetBookingsRequest bookingsRequest)
        {
            // With impersonation, the plain Calendar of whichever mailbox the service is acting as
            // is used, and no name resolution is needed.
            if (siteConfiguration.EnableApplicationImpersonation)
            {
                return new FolderId(WellKnownFolderName.Calendar);
            }

            // Otherwise the room id is resolved to a mailbox, and that mailbox's calendar is
            // targeted directly.
            var emailAddress = exchangeNameResolver.ResolveName(bookingsRequest.RoomId).Mailbox.Address;
            return new FolderId(WellKnownFolderName.Calendar, new Mailbox(emailAddress));
        }
    }
    
    /// <summary>
    /// Holds the folder and view needed for a single calendar query.
    /// </summary>
    public class ExchangeRequest
    {
        public FolderId FolderId { get; set; }
        public CalendarView CalendarView { get; set; }
    }
    
}
