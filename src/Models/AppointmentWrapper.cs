/*
 * Wraps an EWS Appointment and copies its fields into virtual properties, so booking code can read
 * them without touching the EWS object. Building from an Appointment loads every wrapped field at
 * once, including the host name, meeting-started and impromptu values kept as extended properties.
 * Body and HasConflictingMeetings are read lazily on first access instead. Update, Save and Delete
 * act on the wrapped Appointment.
 */
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Models
{
    public class AppointmentWrapper
    {
        /// <summary>
        /// Names that are matched against each extended property's PropertyDefinition.Name while
        /// loading.
        /// </summary>
        public const string HostNameKey = "HostName";
        public const string MeetingStartedKey = "MeetingStarted";
        public const string ImpromptuKey = "Impromptu";

        private MessageBody body;
        private bool? hasConflictingMeetings;

        public virtual MessageBody Body
        {
            get
            {
                // Read from the appointment only while no body is cached. Once it has been read or
                // set, later calls return the cached value even if the appointment changes.
                if (body == null && ConcreteAppointment != null)
                {
                    body = ConcreteAppointment.Body;
                }

                return body;
            }
            set { body = value; }
        }

        public virtual Appointment ConcreteAppointment { get; set; }
        public virtual MeetingResponseType MyResponseType { get; set; }
        public virtual DateTime Start { get; set; }
        public virtual DateTime End { get; set; }
        public virtual string ICalUid { get; set; }
        public virtual ItemId Id { get; set; }
        public virtual DateTime DateTimeCreated { get; set; }
        public virtual DateTime LastModifiedTime { get; set; }
        public virtual string Subject { get; set; }
        public virtual Sensitivity Sensitivity { get; set; }
        public virtual bool IsRecurring { get; set; }
        public virtual List<Attendee> OptionalAttendees { get; set; }
        public virtual List<Attendee> RequiredAttendees { get; set; }
        public virtual EmailAddress Organizer { get; set; }
        public virtual string HostName { get; set; }
        public virtual string MeetingStarted { get; set; }
        public virtual string Impromptu { get; set; }

        public virtual bool HasConflictingMeetings
        {
            get
            {
                // Computed once from ConflictingMeetingCount, so a count of 2 gives true. With no
                // appointment and no value set, the getter returns false.
                if (hasConflictingMeetings == null && ConcreteAppointment != null)
                {
                    hasConflictingMeetings = ConcreteAppointment.ConflictingMeetingCount != 0;
                }

                return hasConflictingMeetings != null && hasConflictingMeetings == true;
            }
            set { hasConflictingMeetings = value; }
        }

        public AppointmentWrapper()
        {
        }

        /// <summary>
        /// The appointment must not be null, because LoadWrappedProperties reads from it straight
        /// away.
        /// </summary>
        public AppointmentWrapper(Appointment appointment)
        {
            ConcreteAppointment = appointment;
            LoadWrappedProperties();
        }

        public virtual void LoadEditableProperties()
        {
            Start = ConcreteAppointment.Start;
            End = ConcreteAppointment.End;
            Subject = ConcreteAppointment.Subject;
            // An extended property whose value is not a string yields null. A key that is absent
            // from the collection leaves the current property value unchanged.
            foreach (ExtendedProperty extendedProp in ConcreteAppointment.ExtendedProperties)
            {
                if (extendedProp.PropertyDefinition.Name == HostNameKey)
                {
                    HostName = extendedProp.Value as string;
                }
                if (extendedProp.PropertyDefinition.Name == MeetingStartedKey)
                {
                    MeetingStarted = extendedProp.Value as string;
                }
                if (extendedProp.PropertyDefinition.Name == ImpromptuKey)
                {
                    Impromptu = extendedProp.Value as string;
                }
            }
        }

        public virtual void LoadWrappedProperties()
        {
            LoadEditableProperties();

            Id = ConcreteAppointment.Id;
            ICalUid = ConcreteAppointment.ICalUid;
            DateTimeCreated = ConcreteAppointment.DateTimeCreated;
            LastModifiedTime = ConcreteAppointment.LastModifiedTime;
            Sensitivity = ConcreteAppointment.Sensitivity;
            IsRecurring = ConcreteAppointment.IsRecurring;
            MyResponseType = ConcreteAppointment.MyResponseType;
            // Attendees are copied into new lists, so changes to these lists do not reach the
            // appointment's own collections.
            OptionalAttendees = new List<Attendee>(ConcreteAppointment.OptionalAttendees);
            RequiredAttendees = new List<Attendee>(ConcreteAppointment.RequiredAttendees);
            Organizer = ConcreteAppointment.Organizer;
        }

        /// <summary>
        /// Sends the wrapped appointment's current state. Values changed only on this wrapper's
        /// properties, such as Start or Subject, are not written back first.
        /// </summary>
        public virtual void Update(ConflictResolutionMode resolution, SendInvitationsOrCancellationsMode mode)
        {
            ConcreteAppointment.Update(resolution, mode);
        }

        public virtual void Save(FolderId folderId)
        {
            ConcreteAppointment.Save(folderId);
        }

        public virtual void Delete(DeleteMode deleteMode)
        {
            ConcreteAppointment.Delete(deleteMode);
        }
    }
}
