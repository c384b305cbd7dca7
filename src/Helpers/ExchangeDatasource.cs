/*
 * Reads and writes room calendar appointments through IExchangeService, returning
 * AppointmentWrapper objects. Queries are shaped by ExchangeRequestBuilder; results are filtered
 * to accepted or organised meetings and then loaded one by one. Writes reload the appointment with
 * a fixed set of extra properties so the wrapper reflects the saved state. Related appointments in
 * another mailbox are located by turning the hex iCalendar UID into the base64 form used by the
 * search filter.
 */
using System;
using System.Linq;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Exceptions;
using ExchangeCloudConnector.Factories;
using ExchangeCloudConnector.Models;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Helpers
{
    public class ExchangeDatasource
    {
        private IExchangeService exchangeService;
        private readonly Factories.ExchangeRequestBuilder exchangeRequestBuilder;
        private readonly LoggerWrapper loggerWrapper;
        /// <summary>
        /// Custom appointment properties stored as string arrays in the appointment property set,
        /// read back through additionalProperties.
        /// </summary>
        public static ExtendedPropertyDefinition ExtendedHostNameProperty = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Appointment, "HostName", MapiPropertyType.StringArray);
        public static ExtendedPropertyDefinition ExtendedMeetingStartedProperty = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Appointment, "MeetingStarted", MapiPropertyType.StringArray);
        public static ExtendedPropertyDefinition ExtendedImpromptuProperty = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Appointment, "Impromptu", MapiPropertyType.StringArray);
        /// <summary>
        /// Requested alongside the first-class properties on every reload after a write and on
        /// related-appointment lookups; FindBookings loads without them.
        /// </summary>
        private readonly System.Collections.Generic.IEnumerable<PropertyDefinitionBase> additionalProperties =  new PropertyDefinitionBase[] { AppointmentSchema.ConflictingMeetingCount, ExtendedHostNameProperty, ExtendedMeetingStartedProperty, ExtendedImpromptuProperty };
        
        public ExchangeDatasource(
            IExchangeService exchangeService, 
            ExchangeRequestBuilder exchangeRequestBuilder,
            LoggerWrapper loggerWrapper
        ) {
            this.exchangeService = exchangeService;
            this.exchangeRequestBuilder = exchangeRequestBuilder;
            this.loggerWrapper = loggerWrapper;
        }

        public virtual System.Collections.Generic.IEnumerable<AppointmentWrapper> FindBookings(GetBookingsRequest bookingsRequest)
        {
            var request = exchangeRequestBuilder.BuildAppointmentsRequest(bookingsRequest);
            var folderId = request.FolderId;
            var calendarView = request.CalendarView;

            // Filtering by response type uses the search results, so filtered appointments are
            // never loaded.
            return exchangeService.FindAppointments(folderId, calendarView)
                .Where(a => FilterAppointment(a, bookingsRequest.RoomId))
                .ToCachingEnumerable()
                .Each(a =>
                {
                    try
                    {
                        // A failed load is logged and the appointment is still returned, holding
                        // only what the search supplied.
                        exchangeService.LoadAppointment(a, null);
                    }
                    catch (Exception e)
                    {
                        var e2 = string.Format("Unable to build a booking for appointment {0}: {1} - {2}",
                            bookingsRequest.RoomId, a.Start, a.End);
                        loggerWrapper.Error(e2, e);
                    }
                });
        }

        public virtual void UpdateAndLoad(AppointmentWrapper appointmentWrapper)
        {
            // AutoResolve lets the server settle conflicting changes, and the update is sent to
            // all attendees; the reload afterwards picks up server-side values.
            appointmentWrapper.Update(
              Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AutoResolve,
              Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode.SendOnlyToAll);

            exchangeService.LoadAppointment(appointmentWrapper, additionalProperties);
        }

        public virtual void SaveAndLoad(AppointmentWrapper appointmentWrapper, string roomEmail)
        {
            // The appointment is saved into the Calendar folder of the room's mailbox, not the
            // service account's own.
            var folderId = new FolderId(WellKnownFolderName.Calendar, roomEmail);
            appointmentWrapper.Save(folderId);
            exchangeService.LoadAppointment(appointmentWrapper, additionalProperties);
        }

        public virtual void DeleteAppointment(AppointmentWrapper appointment)
        {
            // HardDelete removes the item permanently instead of moving it to Deleted Items.
            appointment.Delete(DeleteMode.HardDelete);
        }        

        public virtual AppointmentWrapper FindAppointment(string bookingId)
        {
            try
            {
                return exchangeService.BindAppointment(new ItemId(bookingId));
            }
            catch (ServiceRemoteException)
            {
                return null;
            }
        }

        public virtual AppointmentWrapper FindRelatedAppiontment(AppointmentWrapper appointmentWrapper, string mailbox)
        {
            string objectId = null;
            try
            {
                // A null or non-hex UID throws here; the failure is logged and null returned.
                objectId = GetObjectIdStringFromUid(appointmentWrapper.ICalUid);
            }
            catch (Exception e)
            {
                loggerWrapper.Error(string.Format("Unable to get object ID from UID {0} for mailbox {1}. Appointment started at {2} and ended at {3}.", appointmentWrapper.ICalUid, mailbox, appointmentWrapper.Start, appointmentWrapper.End), e);
                return null;
            }
            // Matches the binary meeting property with id 3 against the base64-encoded UID bytes.
            var filter = new SearchFilter.IsEqualTo { PropertyDefinition = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Meeting, 3, MapiPropertyType.Binary), Value = objectId };
            // Only one item is requested, so only the first match is considered.
            var view = new ItemView(1) {PropertySet = new PropertySet (BasePropertySet.FirstClassProperties)};
            
            try
            {
                var appointmentWrapperResult = exchangeService.FindAppointments(new FolderId(WellKnownFolderName.Calendar, mailbox), view, filter).FirstOrDefault();
                if (appointmentWrapperResult != null)
                {
                    exchangeService.LoadAppointment(appointmentWrapperResult, additionalProperties);
                    appointmentWrapperResult.LoadWrappedProperties();
                }
                return appointmentWrapperResult;
            }
            catch (CalendarAccessException)
            {
                return null;
            }
        }

        private static string GetObjectIdStringFromUid(string id)
        {
            // Each two hex characters become one byte and a trailing odd character is ignored;
            // e.g. "0A1B" gives bytes 0x0A and 0x1B, encoded as "Chs=".
            var b = new byte[id.Length / 2];
            for (var i = 0; i < (id.Length / 2); i++)
            {
                var b2 = byte.Parse(id.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                b[i] = b2;
            }
            return System.Convert.ToBase64String(b);
        }


        private bool FilterAppointment(AppointmentWrapper appointment, string mailbox)
        {
            // Only Accept and Organizer pass; Unknown is additionally logged with room and times.
            var returnValue = appointment.MyResponseType == MeetingResponseType.Accept || appointment.MyResponseType == MeetingResponseType.Organizer;
            if (!returnValue)
            {
                loggerWrapper.Info(string.Format("Filtering appointment '{0}' for room {1} because its response type is {2}.", appointment.Subject, mailbox, appointment.MyResponseType));
            }
            if (appointment.MyResponseType == MeetingResponseType.Unknown)
            {
                loggerWrapper.Info(string.Format("Appointment details: room [{0}] times [{1}] [{2}]", mailbox, appointment.Start, appointment.End));
            }
            return returnValue;
        }
    }
}
