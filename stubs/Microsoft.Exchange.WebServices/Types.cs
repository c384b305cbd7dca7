// Stand-in for the EWS Managed API and the Exchange server behind it: the value types, views,
// property definitions and exceptions that the connector uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2007_SP1 }
    public enum WellKnownFolderName { Calendar }
    public enum ItemTraversal { Shallow }
    public enum BasePropertySet { IdOnly, FirstClassProperties }
    public enum BodyType { Text }
    public enum ConnectingIdType { SmtpAddress }
    public enum DefaultExtendedPropertySet { Meeting, Appointment }
    public enum MapiPropertyType { String, StringArray, Binary }
    public enum MeetingResponseType { Unknown, Organizer, Tentative, Accept, Decline, NoResponseReceived }
    public enum Sensitivity { Normal, Personal, Private, Confidential }
    public enum ConflictResolutionMode { AutoResolve }
    public enum SendInvitationsOrCancellationsMode { SendOnlyToAll }
    public enum DeleteMode { HardDelete }
    public enum ResolveNameSearchLocation { ContactsThenDirectory }
    public enum PhoneNumberKey { BusinessPhone }

    /// <summary>304 is the calendar-access error that the connector maps to "failed to open calendar".</summary>
    public enum ServiceError { ErrorItemNotFound = 1, ErrorServerBusy = 2, ErrorNonExistentMailbox = 304 }

    [Flags]
    public enum TraceFlags
    {
        EwsRequest = 1, EwsResponse = 2, EwsResponseHttpHeaders = 4, EwsRequestHttpHeaders = 8,
        AutodiscoverRequest = 16, AutodiscoverResponse = 32, AutodiscoverResponseHttpHeaders = 64,
        AutodiscoverConfiguration = 128, DebugMessage = 256
    }

    public interface ITraceListener
    {
        void Trace(string traceType, string traceMessage);
    }

    public class WebCredentials
    {
        public WebCredentials(string username, string password)
        {
            Username = username;
            Password = password;
        }

        internal string Username { get; private set; }
        internal string Password { get; private set; }
    }

    public class ImpersonatedUserId
    {
        /// <summary>
        /// The id type is dropped, so the id is always taken as an SMTP address, whereas the real
        /// class keeps it as IdType.
        /// </summary>
        public ImpersonatedUserId(ConnectingIdType idType, string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }

    public class EmailAddress
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }

    public class Attendee : EmailAddress
    {
        public MeetingResponseType? ResponseType { get; set; }
    }

    public class AttendeeCollection : IEnumerable<Attendee>
    {
        internal readonly List<Attendee> Items = new List<Attendee>();

        internal AttendeeCollection Copy()
        {
            var copy = new AttendeeCollection();
            copy.Items.AddRange(Items);
            return copy;
        }

        public Attendee Add(string smtpAddress)
        {
            var attendee = new Attendee { Address = smtpAddress };
            Items.Add(attendee);
            return attendee;
        }

        public IEnumerator<Attendee> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Mailbox
    {
        public Mailbox(string address)
        {
            Address = address;
        }

        public string Address { get; private set; }

        public static implicit operator Mailbox(string smtpAddress)
        {
            return new Mailbox(smtpAddress);
        }
    }

    public class FolderId
    {
        /// <summary>
        /// The folder name is dropped, so every FolderId stands for its mailbox's calendar, whereas
        /// the real class keeps FolderName.
        /// </summary>
        public FolderId(WellKnownFolderName folderName, Mailbox mailbox = null)
        {
            Mailbox = mailbox;
        }

        public Mailbox Mailbox { get; private set; }

        /// <summary>The folder's mailbox, or null for the acting mailbox's own folder.</summary>
        internal string MailboxAddress
        {
            get { return Mailbox == null ? null : Mailbox.Address; }
        }
    }

    public class ItemId
    {
        public ItemId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; private set; }

        public override string ToString() { return UniqueId; }
    }

    public class MessageBody
    {
        /// <summary>
        /// The body type is dropped, whereas the real class keeps BodyType.
        /// </summary>
        public MessageBody(BodyType bodyType, string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public override string ToString() { return Text; }
    }

    public abstract class PropertyDefinitionBase
    {
    }

    public class PropertyDefinition : PropertyDefinitionBase
    {
    }

    public static class AppointmentSchema
    {
        public static readonly PropertyDefinition ConflictingMeetingCount = new PropertyDefinition();
    }

    /// <summary>Keyed by its property set and its name, or its id where it has no name.</summary>
    public class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        /// <summary>
        /// The MAPI type is dropped here and in the id constructor below, whereas the real class
        /// keeps MapiType.
        /// </summary>
        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, string name, MapiPropertyType mapiType)
        {
            PropertySet = propertySet;
            Name = name;
        }

        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, int id, MapiPropertyType mapiType)
        {
            PropertySet = propertySet;
            Id = id;
        }

        public DefaultExtendedPropertySet PropertySet { get; private set; }
        public string Name { get; private set; }
        public int? Id { get; private set; }

        internal bool SameKey(ExtendedPropertyDefinition other)
        {
            return PropertySet == other.PropertySet && Name == other.Name && Id == other.Id;
        }
    }

    public class ExtendedProperty
    {
        public ExtendedPropertyDefinition PropertyDefinition { get; internal set; }
        public object Value { get; internal set; }
    }

    public class ExtendedPropertyCollection : IEnumerable<ExtendedProperty>
    {
        internal readonly List<ExtendedProperty> Items = new List<ExtendedProperty>();

        internal ExtendedProperty Find(ExtendedPropertyDefinition definition)
        {
            return Items.FirstOrDefault(p => p.PropertyDefinition.SameKey(definition));
        }

        public IEnumerator<ExtendedProperty> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The stand-in always loads every stored value, whatever a set names.</summary>
    public class PropertySet
    {
        public static readonly PropertySet IdOnly = new PropertySet(BasePropertySet.IdOnly);

        public PropertySet(BasePropertySet basePropertySet, IEnumerable<PropertyDefinitionBase> additionalProperties = null)
        {
        }

        public BodyType? RequestedBodyType { get; set; }
    }

    public class CalendarView
    {
        public CalendarView(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }
        public ItemTraversal Traversal { get; set; }
        public PropertySet PropertySet { get; set; }
    }

    public class ItemView
    {
        public ItemView(int pageSize)
        {
            PageSize = pageSize;
        }

        public int PageSize { get; private set; }
        public PropertySet PropertySet { get; set; }
    }

    public class FolderView
    {
        /// <summary>
        /// The page size is ignored, whereas the real view limits each page of folders to it.
        /// </summary>
        public FolderView(int pageSize) { }

        public PropertySet PropertySet { get; set; }
    }

    public abstract class SearchFilter
    {
        public sealed class IsEqualTo : SearchFilter
        {
            public PropertyDefinitionBase PropertyDefinition { get; set; }
            public object Value { get; set; }
        }
    }

    public class FindItemsResults<T> : IEnumerable<T>
    {
        /// <summary>
        /// Only enumeration is offered, whereas the real results also carry TotalCount and
        /// MoreAvailable.
        /// </summary>
        private readonly List<T> items;

        internal FindItemsResults(IEnumerable<T> items)
        {
            this.items = items.ToList();
        }

        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class FindFoldersResults
    {
        public int TotalCount { get; internal set; }
    }

    public class PhoneNumberDictionary
    {
        /// <summary>
        /// Nothing ever fills this stub's dictionary, so every lookup fails, whereas the real one
        /// holds the contact's numbers.
        /// </summary>
        private readonly Dictionary<PhoneNumberKey, string> numbers = new Dictionary<PhoneNumberKey, string>();

        public bool TryGetValue(PhoneNumberKey key, out string phoneNumber)
        {
            return numbers.TryGetValue(key, out phoneNumber);
        }
    }

    public class Contact
    {
        public string DisplayName { get; internal set; }
        public PhoneNumberDictionary PhoneNumbers { get; internal set; }
    }

    public class NameResolution
    {
        public EmailAddress Mailbox { get; internal set; }
        public Contact Contact { get; internal set; }
    }

    public class NameResolutionCollection : IEnumerable<NameResolution>
    {
        internal readonly List<NameResolution> Items = new List<NameResolution>();

        public IEnumerator<NameResolution> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ServiceLocalException : Exception
    {
        public ServiceLocalException(string message) : base(message) { }
    }

    public class AutodiscoverLocalException : ServiceLocalException
    {
        public AutodiscoverLocalException(string message) : base(message) { }
    }

    public class ServiceRemoteException : Exception
    {
        public ServiceRemoteException(string message) : base(message) { }
    }

    /// <summary>What a failed HTTP exchange gives, such as the 401 of refused credentials.</summary>
    public class ServiceRequestException : ServiceRemoteException
    {
        public ServiceRequestException(string message) : base(message) { }
    }

    public class ServiceResponseException : ServiceRemoteException
    {
        public ServiceResponseException(ServiceError errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ServiceError ErrorCode { get; private set; }
    }

    public class ServerBusyException : ServiceResponseException
    {
        public ServerBusyException(string message) : base(ServiceError.ErrorServerBusy, message) { }
    }
}

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    public class AutodiscoverError
    {
        public string Message { get; internal set; }
        public string ErrorCode { get; internal set; }
        public string DebugData { get; internal set; }
    }

    public class AutodiscoverRemoteException : Data.ServiceRemoteException
    {
        public AutodiscoverRemoteException(string message, AutodiscoverError error) : base(message)
        {
            Error = error;
        }

        public AutodiscoverError Error { get; private set; }
    }
}
