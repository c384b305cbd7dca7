/*
 * Converts booking requests into Exchange Web Services appointments wrapped in AppointmentWrapper.
 * For a new booking it builds an Appointment bound to the injected service, with the room as a
 * resource and the contact details as named string extended properties. For an edit it changes an
 * existing wrapper in place, overwriting only the fields the request supplies. Both paths use the
 * same property names ("HostName", "Email", "Phone", "Impromptu") in the Appointment property set,
 * so an edit replaces the value an add stored.
 */
using System;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Models;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Factories
{
    public class AppointmentFactory
    {
        /// <summary>
        /// Every appointment built by BuildFromAddBookingRequest is bound to this service instance.
        /// </summary>
        private readonly ExchangeService exchangeService;

        public AppointmentFactory(ExchangeService exchangeService)
        {
            this.exchangeService = exchangeService;
        }

        /// <summary>
        /// The request must carry RoomEmail, StartTime and EndTime, because the code dereferences
        /// them and calls .Value directly. A null time throws InvalidOperationException rather than
        /// producing an appointment.
        /// </summary>
        public virtual AppointmentWrapper BuildFromAddBookingRequest(AddBookingRequest addBookingRequest)
        {
            Appointment appointment = new Appointment(exchangeService)
                                          {
                                              Subject = addBookingRequest.Purpose,
                                              Body = new MessageBody(BodyType.Text, addBookingRequest.Notes),
                                          };
            // The room's mailbox address is added as a resource attendee rather than a required
            // attendee.
            appointment.Resources.Add(addBookingRequest.RoomEmail.Address);
            appointment.Start = addBookingRequest.StartTime.Value;
            appointment.End = addBookingRequest.EndTime.Value;
            // Host, Email and Phone are stored only when non-empty, so an appointment created
            // without them has no such extended property at all.
            if (!string.IsNullOrEmpty(addBookingRequest.Host))
            {
                appointment.SetExtendedProperty(
                    new ExtendedPropertyDefinition(
                        DefaultExtendedPropertySet.Appointment, "HostName", MapiPropertyType.String),
                    addBookingRequest.Host);
            }
            if (!string.IsNullOrEmpty(addBookingRequest.Email))
            {
                appointment.SetExtendedProperty(
                    new ExtendedPropertyDefinition(
                        DefaultExtendedPropertySet.Appointment, "Email", MapiPropertyType.String),
                    addBookingRequest.Email);
            }
            if (!string.IsNullOrEmpty(addBookingRequest.Phone))
            {
                appointment.SetExtendedProperty(
                    new ExtendedPropertyDefinition(
                        DefaultExtendedPropertySet.Appointment, "Phone", MapiPropertyType.String),
                    addBookingRequest.Phone);
            }

            // Unlike the contact fields, the impromptu flag is always written, using its XML
            // string form.
            appointment.SetExtendedProperty(
                    new ExtendedPropertyDefinition(
                        DefaultExtendedPropertySet.Appointment, "Impromptu", MapiPropertyType.String),
                        addBookingRequest.Impomptu.ToXmlString());

            return new AppointmentWrapper { ConcreteAppointment = appointment };
        }

        /// <summary>
        /// Only non-empty strings and times that have a value overwrite the appointment, so a blank
        /// field in the request keeps the existing value and cannot clear it.
        /// </summary>
        public virtual void CopyUpdatesFromEditBookingRequest(AppointmentWrapper appointment, EditBookingRequest editBookingRequest)
        {
            if (!string.IsNullOrEmpty(editBookingRequest.NewPurpose))
            {
                appointment.ConcreteAppointment.Subject = editBookingRequest.NewPurpose;
            }
            if (!string.IsNullOrEmpty(editBookingRequest.NewNotes))
            {
                appointment.ConcreteAppointment.Body = new MessageBody(BodyType.Text, editBookingRequest.NewNotes);
            }
            if (editBookingRequest.NewStartTime.HasValue)
            {
                // The time zone is set to the server's local zone before the new time is assigned.
                appointment.ConcreteAppointment.StartTimeZone = TimeZoneInfo.Local;
                appointment.ConcreteAppointment.Start = editBookingRequest.NewStartTime.Value;
            }
            if (editBookingRequest.NewEndTime.HasValue)
            {
                appointment.ConcreteAppointment.StartTimeZone = TimeZoneInfo.Local;
                appointment.ConcreteAppointment.End = editBookingRequest.NewEndTime.Value;
            }
            if (!string.IsNullOrEmpty(editBookingRequest.NewHost))
            {
                appointment.ConcreteAppointment.SetExtendedProperty(
                    new ExtendedPropertyDefinition(
                        DefaultExtendedPropertySet.Appointment, "HostName", MapiPropertyType.String),
                    editBookingRequest.NewHost);
            }
            if (!string.IsNullOrEmpty(editBookingRequest.NewEmail))
            {
                appointment.ConcreteAppointment.SetExtendedProperty(
                    new ExtendedPropertyDefinition(
                        DefaultExtendedPropertySet.Appointment, "Email", MapiPropertyType.String),
                    editBookingRequest.NewEmail);
            }
            if (!string.IsNullOrEmpty(editBookingRequest.NewPhone))
            {
                appointment.ConcreteAppointment.SetExtendedProperty(
                    new ExtendedPropertyDefinition(
                        DefaultExtendedPropertySet.Appointment, "Phone", MapiPropertyType.String),
                    editBookingRequest.NewPhone);
            }

            // Impromptu and MeetingStarted are written on every edit, whatever else the request
            // changes, so the edit request's values always replace the stored ones.
            appointment.ConcreteAppointment.SetExtendedProperty(
                    new ExtendedPropertyDefinition(
                        DefaultExtendedPropertySet.Appointment, "Impromptu", MapiPropertyType.String),
                        editBookingRequest.Impromptu.ToXmlString());

            appointment.ConcreteAppointment.SetExtendedProperty(
                    new ExtendedPropertyDefinition(
                        DefaultExtendedPropertySet.Appointment, "MeetingStarted", MapiPropertyType.String),
                        editBookingRequest.MeetingStarted.ToXmlString());

            // Called last, after every change to ConcreteAppointment has been made.
            appointment.LoadEditableProperties();
        }
    }
}
