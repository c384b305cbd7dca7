/*
 * Builds the booking API's attendee list from an Exchange appointment. When the organizer's own
 * copy of the meeting is given, attendees come from that copy, because the room's copy may list
 * fewer people. Each attendee's address is resolved through ExchangeNameResolver to fill in the
 * display name and business phone. If nobody is found, a single host entry is made from the host
 * or organizer name. A resolution failure of type ExchangeUserNotFoundException never aborts the
 * list; it only yields an entry with fewer fields.
 */
using System.Collections.Generic;
using System.Linq;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Exceptions;
using ExchangeCloudConnector.Helpers;
using ExchangeCloudConnector.Models;
using Microsoft.Exchange.WebServices.Data;
using Attendee = ExchangeCloudConnector.ApiModels.Attendee;
using ExchangeAttendee = Microsoft.Exchange.WebServices.Data.Attendee;

namespace ExchangeCloudConnector.Factories
{
    public class AttendeeApiFactory
    {

        /// <summary>
        /// Exchange response types mapped to API status strings. Organizer, Unknown and
        /// NoResponseReceived all become "noresponse", so only Accept, Decline and Tentative are
        /// told apart.
        /// </summary>
        private static readonly Dictionary<MeetingResponseType, string> ResponseMap = new Dictionary<MeetingResponseType, string>
                                                                                          {
                                                                                              {MeetingResponseType.Accept, "accepted"},
                                                                                              {MeetingResponseType.Decline, "declined"},
                                                                                              {MeetingResponseType.Tentative, "tentative"},
                                                                                              {MeetingResponseType.Unknown, "noresponse"},
                                                                                              {MeetingResponseType.Organizer, "noresponse"},
                                                                                              {MeetingResponseType.NoResponseReceived, "noresponse"}
                                                                                          };

        private const string ATTENDEE = "attendee";
        private const string HOST = "host";

        private readonly ExchangeNameResolver exchangeNameResolver;

        public AttendeeApiFactory(ExchangeNameResolver exchangeNameResolver)
        {
            this.exchangeNameResolver = exchangeNameResolver;
        }

        public virtual AttendeesCollection BuildAttendees(AppointmentWrapper appointment, AppointmentWrapper organizersAppointment)
        {
            var attendees = new List<ExchangeAttendee>();

            if (organizersAppointment != null)
            {
                // With the organizer's copy, both of its attendee lists are used. From the room's
                // copy, only the required attendee whose address matches the organizer is added.
                attendees.AddRange(organizersAppointment.OptionalAttendees);
                attendees.AddRange(organizersAppointment.RequiredAttendees);
                attendees.AddRange(appointment.RequiredAttendees.Where(a => a.Address == organizersAppointment.Organizer.Address));
            }
            else
            {
                attendees.AddRange(appointment.OptionalAttendees);
                attendees.AddRange(appointment.RequiredAttendees);
            }

            // Roles are judged against the room appointment's organizer, not the organizer's copy.
            var apiAttendees = new List<Attendee>(attendees.Map(x => BuildApiAttendee(x, appointment.Organizer)));

            // An empty list still gets one host entry, so a booking is never returned with no
            // attendees.
            if (apiAttendees.Count == 0)
            {
                // An explicit host name takes precedence over the Exchange organizer name.
                var name = appointment.HostName ?? appointment.Organizer.Name;
                var organizer = LookupOrganizer(name);

                apiAttendees.Add(organizer);
            }

            return new AttendeesCollection {Attendees = apiAttendees};
        }

        private Attendee LookupOrganizer(string name)
        {
            try
            {
                var exchangeUser = exchangeNameResolver.ResolveName(name);

                var phone = LookupPhoneNumber(exchangeUser);

                // The organizer is always reported as accepted, whatever the mailbox says.
                return new Attendee
                           {
                               Role = HOST,
                               Email = exchangeUser.Mailbox.Address,
                               Name = exchangeUser.Contact.DisplayName,
                               Phone = phone,
                               Status = ResponseMap[MeetingResponseType.Accept]
                           };
            }
            catch (ExchangeUserNotFoundException)
            {
                // When the name cannot be resolved, the host entry keeps the raw name but has no
                // email or phone.
                return new Attendee
                           {
                               Role = HOST,
                               Name = name,
                               Status = ResponseMap[MeetingResponseType.Accept]
                           };
            }
        }

        private static string LookupPhoneNumber(ExchangeUser exchangeUser)
        {
            var phone = "";
            // Reads only the business phone entry from the resolved user's phone numbers.
            exchangeUser.PhoneNumbers.TryGetValue(PhoneNumberKey.BusinessPhone, out phone);
            return phone;
        }

        private Attendee BuildApiAttendee(ExchangeAttendee attendee, EmailAddress organizer)
        {
            try
            {
                var exchangeUser = exchangeNameResolver.ResolveName(attendee.Address);

                var phone = LookupPhoneNumber(exchangeUser);

                return new Attendee
                           {
                               Role = DetermineRole(attendee, organizer),
                               Email = attendee.Address,
                               Name = exchangeUser.Contact.DisplayName,
                               Phone = phone,
                               Status = MapResponseType(attendee)
                           };
            }
            catch (ExchangeUserNotFoundException)
            {
                // Unresolved attendees still keep their address, role and status; only the name
                // and phone are dropped.
                return new Attendee
                           {
                               Role = DetermineRole(attendee,organizer),
                               Email = attendee.Address,
                               Status = MapResponseType(attendee)
                           };
            }
        }

        private static string DetermineRole(ExchangeAttendee attendee, EmailAddress organizer)
        {
            if( (organizer).Address == attendee.Address)
            {
                return HOST;
            }
            return ATTENDEE;
        }

        private static string MapResponseType(ExchangeAttendee attendee)
        {
            // A missing response type is reported as "noresponse".
            return attendee.ResponseType.HasValue ? ResponseMap[attendee.ResponseType.Value] : ResponseMap[MeetingResponseType.NoResponseReceived];
        }
    }
}
