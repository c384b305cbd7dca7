/*
 * Turns Exchange appointments into booking API records and wraps a list of them in a timestamped
 * result. For each appointment, it first tries to load the organizer's copy of the same meeting.
 * That copy feeds both the confidentiality check and AttendeeApiFactory. All times are formatted
 * through the RoomWizard date and time helpers, using the caller's time zone.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Exceptions;
using ExchangeCloudConnector.Helpers;
using ExchangeCloudConnector.Models;
using Booking = ExchangeCloudConnector.ApiModels.Booking;

namespace ExchangeCloudConnector.Factories
{
    public class BookingApiFactory 
    {
        private readonly AttendeeApiFactory attendeeApiFactory;
        private readonly ExchangeDatasource exchangeDatasource;
        private readonly LoggerWrapper logger;

        public BookingApiFactory(AttendeeApiFactory attendeeApiFactory, ExchangeDatasource exchangeDatasource, LoggerWrapper logger)
        {
            this.attendeeApiFactory = attendeeApiFactory;
            this.exchangeDatasource = exchangeDatasource;
            this.logger = logger;
        }

        /// <summary>
        /// timeZone is passed unchanged to every date and time formatting call; null is the
        /// default.
        /// </summary>
        public virtual Booking BuildBooking(AppointmentWrapper appointment, string timeZone = null)
        {
            AppointmentWrapper organizersAppointment = null;

            // Any failure loading the organizer's copy is logged and swallowed, so the booking is
            // still built from the room's copy alone, with organizersAppointment left null.
            try
            {
                organizersAppointment = exchangeDatasource.FindRelatedAppiontment(appointment, appointment.Organizer.Address);
            }
            catch (Exception e)
            {
                logger.Error("Couldn't load the organizer's appointment: " + e.Message, e);
            }

            // The booking is confidential if either copy is marked Confidential or Private. For
            // example, a Normal room copy with a Private organizer copy gives "yes".
            var isConfidential =
                new[] {Microsoft.Exchange.WebServices.Data.Sensitivity.Confidential, Microsoft.Exchange.WebServices.Data.Sensitivity.Private}.Any(
                    x => x==appointment.Sensitivity || (organizersAppointment != null && x == organizersAppointment.Sensitivity));

            return new Booking
                       {
                           Purpose = appointment.Subject,
                           StartDate = appointment.Start.RoomWizardDate(timeZone),
                           StartTime = appointment.Start.RoomWizardTime(timeZone),
                           EndDate = appointment.End.RoomWizardDate(timeZone),
                           EndTime = appointment.End.RoomWizardTime(timeZone),
                           BookingCreationDate = appointment.DateTimeCreated.RoomWizardDate(timeZone),
                           BookingCreationTime = appointment.DateTimeCreated.RoomWizardTime(timeZone),
                           BookingModificationDate = appointment.LastModifiedTime.RoomWizardDate(timeZone),
                           BookingModificationTime = appointment.LastModifiedTime.RoomWizardTime(timeZone),
                           BookingId = appointment.Id.UniqueId.EncodeBase64String(),
                           Confidential = isConfidential ? "yes" : "no",
                           PasswordProtected = "no",
                           Notes = appointment.Body != null ? appointment.Body.Text : String.Empty,
                           Repetition = appointment.IsRecurring ? "Y" : "N",
                           Attendees = attendeeApiFactory.BuildAttendees(appointment,organizersAppointment),
                           Impromptu = appointment.Impromptu.TryParse(),
                           MeetingStarted = appointment.MeetingStarted.TryParse()
                       };
        }

        public virtual GetBookingsResult BuildBookingsResult(string roomId, string timeZone, IEnumerable<Booking> bookings)
        {
            // The result is stamped with the server's current local time, converted through the
            // requested time zone like the booking times.
            var now = DateTime.Now;

            var result = new GetBookingsResult()
                          {
                              Date = now.RoomWizardDate(timeZone),
                              Time = now.RoomWizardTime(timeZone),
                              ResultCode = ApiStatusCode.Ok,
                              Bookings = new BookingsCollection()
                              {
                                  Bookings = new List<Booking>(bookings),
                                  RoomId = roomId
                              }
                          };
            return result;
        }
    }
}
