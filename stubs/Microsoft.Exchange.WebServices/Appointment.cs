// Stand-in for the EWS Managed API and the Exchange server behind it: appointments, saved into,
// loaded from, updated in and deleted from the in-memory organisation's calendars.
using System;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class ServiceObject
    {
        public abstract void Load(PropertySet propertySet);
    }

    public abstract class Item : ServiceObject
    {
    }

    public class Appointment : Item
    {
        private ExchangeService service;

        public Appointment(ExchangeService service)
        {
            this.service = service;
            Resources = new AttendeeCollection();
            RequiredAttendees = new AttendeeCollection();
            OptionalAttendees = new AttendeeCollection();
            ExtendedProperties = new ExtendedPropertyCollection();
        }

        public ItemId Id { get; private set; }
        public string ICalUid { get; private set; }
        public DateTime DateTimeCreated { get; private set; }
        public DateTime LastModifiedTime { get; private set; }
        public EmailAddress Organizer { get; private set; }
        public MeetingResponseType MyResponseType { get; private set; }
        public int ConflictingMeetingCount { get; private set; }
        public string Subject { get; set; }
        public MessageBody Body { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public TimeZoneInfo StartTimeZone { get; set; }
        public Sensitivity Sensitivity { get; set; }
        public bool IsRecurring { get; private set; }
        public AttendeeCollection Resources { get; private set; }
        public AttendeeCollection RequiredAttendees { get; private set; }
        public AttendeeCollection OptionalAttendees { get; private set; }
        public ExtendedPropertyCollection ExtendedProperties { get; private set; }

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            var property = ExtendedProperties.Find(extendedPropertyDefinition);
            if (property == null)
                ExtendedProperties.Items.Add(property = new ExtendedProperty { PropertyDefinition = extendedPropertyDefinition });
            property.Value = value;
        }

        /// <summary>
        /// The Meeting set's property 3 is the global object id: the Base64 of the bytes that the
        /// ICalUid's hex digits spell.
        /// </summary>
        internal object PropertyValue(ExtendedPropertyDefinition definition)
        {
            if (definition.PropertySet == DefaultExtendedPropertySet.Meeting && definition.Id == 3)
                return Convert.ToBase64String(Enumerable.Range(0, ICalUid.Length / 2)
                    .Select(i => Convert.ToByte(ICalUid.Substring(i * 2, 2), 16)).ToArray());
            var property = ExtendedProperties.Find(definition);
            return property == null ? null : property.Value;
        }

        /// <summary>A copy of every value, the service aside, so that no change is shared.</summary>
        internal Appointment CopyFor(ExchangeService owner)
        {
            var copy = new Appointment(owner);
            copy.CopyFrom(this);
            return copy;
        }

        private void CopyFrom(Appointment source)
        {
            foreach (var property in typeof(Appointment).GetProperties().Where(p => p.CanWrite))
                property.SetValue(this, property.GetValue(source));
            Resources = source.Resources.Copy();
            RequiredAttendees = source.RequiredAttendees.Copy();
            OptionalAttendees = source.OptionalAttendees.Copy();
            ExtendedProperties = new ExtendedPropertyCollection();
            ExtendedProperties.Items.AddRange(source.ExtendedProperties.Items.Select(p =>
                new ExtendedProperty { PropertyDefinition = p.PropertyDefinition, Value = p.Value }));
        }

        /// <summary>Stores a copy in the folder's mailbox calendar, else the acting mailbox's.</summary>
        public void Save(FolderId parentFolderId)
        {
            var target = parentFolderId.MailboxAddress;
            // Save writes Id, ICalUid, the times, Organizer and MyResponseType into this object as
            // well, whereas in the EWS Managed API only the Id comes back and the rest needs a
            // Load; no invitation reaches any attendee here, whereas Exchange sends them on this
            // Save.
            service.Call("CreateItem " + Subject, target, acting =>
            {
                var mailbox = target ?? acting;
                Id = new ItemId(Convert.ToBase64String(Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray()));
                ICalUid = Guid.NewGuid().ToString("N").ToUpperInvariant();
                DateTimeCreated = LastModifiedTime = DateTime.Now;
                Organizer = new EmailAddress { Name = Organisation.DisplayName(mailbox), Address = mailbox };
                MyResponseType = MeetingResponseType.Organizer;
                Organisation.Calendar(mailbox).Add(CopyFor(null));
                return Id;
            });
        }

        /// <summary>
        /// Refreshes every stored value and counts the other appointments of the calendar that
        /// overlap this one.
        /// </summary>
        public override void Load(PropertySet propertySet)
        {
            service.Call("GetItem " + Id, null, acting =>
            {
                var stored = Organisation.Find(Id);
                CopyFrom(stored);
                ConflictingMeetingCount = Organisation.Calendar(Organizer.Address)
                    .Count(a => a != stored && Start < a.End && End > a.Start);
                return Id;
            });
        }

        /// <summary>
        /// Both modes are ignored, so no conflict check is made and no meeting update reaches
        /// attendees, whereas SendOnlyToAll makes Exchange send updates to every attendee.
        /// </summary>
        public void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            service.Call("UpdateItem " + Id, null, acting =>
            {
                var stored = Organisation.Find(Id);
                LastModifiedTime = DateTime.Now;
                stored.CopyFrom(this);
                return Id;
            });
        }

        public void Delete(DeleteMode deleteMode)
        {
            service.Call("DeleteItem " + Id, null, acting =>
            {
                var stored = Organisation.Find(Id);
                return Organisation.Calendar(stored.Organizer.Address).Remove(stored);
            });
        }

        public static Appointment Bind(ExchangeService service, ItemId id)
        {
            var appointment = new Appointment(service) { Id = id };
            appointment.Load(new PropertySet(BasePropertySet.FirstClassProperties));
            return appointment;
        }
    }
}
