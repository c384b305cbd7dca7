/*
 * Models one room booking as exchanged in the API XML: identifiers and privacy markers as
 * attributes, times, dates and texts as child elements, and a nested attendee list. Every date and
 * time is carried as a raw string, so no parsing or format check happens here. Value equality
 * compares fifteen of the seventeen properties, and the hash code combines those same fifteen, so
 * the two stay consistent when bookings are used as dictionary keys or set members.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ExchangeCloudConnector.ApiModels
{
    public class Booking : IEquatable<Booking>
    {
        /// <summary>
        /// Serialized as XML attributes on the booking element rather than as child elements; a
        /// null value leaves the attribute out.
        /// </summary>
        [XmlAttribute(AttributeName = "booking_id")]
        public string BookingId { get; set; }

        [XmlAttribute(AttributeName = "confidential")]
        public string Confidential { get; set; }

        [XmlAttribute(AttributeName = "password_protected")]
        public string PasswordProtected { get; set; }

        /// <summary>
        /// IsNullable makes a null Purpose appear as an empty element marked xsi:nil instead of
        /// being omitted; Notes, the modification stamps, Attendees and the attendee Name and Phone
        /// behave the same way.
        /// </summary>
        [XmlElement(ElementName = "purpose", IsNullable = true)]
        public string Purpose { get; set; }

        [XmlElement(ElementName = "notes", IsNullable = true)]
        public string Notes { get; set; }
            
        /// <summary>
        /// Without IsNullable, a null value here and in the other plain string elements drops the
        /// element from the output.
        /// </summary>
        [XmlElement(ElementName = "repetition")]
        public string Repetition { get; set; }

        [XmlElement(ElementName = "start_time")]
        public string StartTime { get; set; }

        [XmlElement(ElementName = "start_date")]
        public string StartDate { get; set; }

        [XmlElement(ElementName = "end_time")]
        public string EndTime { get; set; }

        [XmlElement(ElementName = "end_date")]
        public string EndDate { get; set; }

        [XmlElement(ElementName = "booking_creation_time")]
        public string BookingCreationTime { get; set; }

        [XmlElement(ElementName = "booking_creation_date")]
        public string BookingCreationDate { get; set; }

        [XmlElement(ElementName = "booking_modification_time", IsNullable = true)]
        public string BookingModificationTime { get; set; }

        [XmlElement(ElementName = "booking_modification_date", IsNullable = true)]
        public string BookingModificationDate { get; set; }

        [XmlElement(ElementName = "attendees", IsNullable = true)]
        public AttendeesCollection Attendees { get; set; }

        /// <summary>
        /// ApiFlag is a value type, so this element is always written, as N by default or Y,
        /// through the XmlEnum names on ApiFlag.
        /// </summary>
        [XmlElement(ElementName = "is_meetingstarted")]
        public ApiFlag MeetingStarted { get; set; }

        [XmlElement(ElementName = "is_impromptu")]
        public ApiFlag Impromptu { get; set; }

        /// <summary>
        /// Compares every property except MeetingStarted and Impromptu, using object.Equals so null
        /// matches null and strings compare by content. Attendees match only when both refer to the
        /// same collection or both are null, since AttendeesCollection keeps reference equality.
        /// </summary>
        public bool Equals(Booking other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other.BookingId, BookingId) && Equals(other.Confidential, Confidential) && Equals(other.PasswordProtected, PasswordProtected) && Equals(other.Purpose, Purpose) && Equals(other.Notes, Notes) && Equals(other.Repetition, Repetition) && Equals(other.StartTime, StartTime) && Equals(other.StartDate, StartDate) && Equals(other.EndTime, EndTime) && Equals(other.EndDate, EndDate) && Equals(other.BookingCreationTime, BookingCreationTime) && Equals(other.BookingCreationDate, BookingCreationDate) && Equals(other.BookingModificationTime, BookingModificationTime) && Equals(other.BookingModificationDate, BookingModificationDate) && Equals(other.Attendees, Attendees);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact Booking type, so an instance of a derived class never equals a
            // Booking through this overload.
            if (obj.GetType() != typeof(Booking)) return false;
            return Equals((Booking)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the repeated multiplication wrap on overflow instead of throwing in a
            // checked build.
            unchecked
            {
                // Each step multiplies the running value by 397 and xors in the next field's hash,
                // with 0 for null; e.g. a BookingId hash of 1 and every other field null gives 1,
                // then 397, then 157609, and so on. The field order follows Equals, leaving out
                // the same two flags.
                int result = BookingId != null ? BookingId.GetHashCode() : 0;
                result = (result * 397) ^ (Confidential != null ? Confidential.GetHashCode() : 0);
                result = (result * 397) ^ (PasswordProtected != null ? PasswordProtected.GetHashCode() : 0);
                result = (result * 397) ^ (Purpose != null ? Purpose.GetHashCode() : 0);
                result = (result * 397) ^ (Notes != null ? Notes.GetHashCode() : 0);
                result = (result * 397) ^ (Repetition != null ? Repetition.GetHashCode() : 0);
                result = (result * 397) ^ (StartTime != null ? StartTime.GetHashCode() : 0);
                result = (result * 397) ^ (StartDate != null ? StartDate.GetHashCode() : 0);
                result = (result * 397) ^ (EndTime != null ? EndTime.GetHashCode() : 0);
                result = (result * 397) ^ (EndDate != null ? EndDate.GetHashCode() : 0);
                result = (result * 397) ^ (BookingCreationTime != null ? BookingCreationTime.GetHashCode() : 0);
                result = (result * 397) ^ (BookingCreationDate != null ? BookingCreationDate.GetHashCode() : 0);
                result = (result * 397) ^ (BookingModificationTime != null ? BookingModificationTime.GetHashCode() : 0);
                result = (result * 397) ^ (BookingModificationDate != null ? BookingModificationDate.GetHashCode() : 0);
                result = (result * 397) ^ (Attendees != null ? Attendees.GetHashCode() : 0);
                return result;
            }
        }

        /// <summary>
        /// The static object.Equals treats two nulls as equal and one null as unequal before
        /// calling the overridden Equals, so neither operand needs a null check.
        /// </summary>
        public static bool operator ==(Booking left, Booking right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Booking left, Booking right)
        {
            return !Equals(left, right);
        }
    }

    public class AttendeesCollection
    {
        /// <summary>
        /// XmlElement on the list puts each attendee directly under the attendees element as
        /// repeated attendee children, with no extra wrapper.
        /// </summary>
        [XmlElement(ElementName = "attendee")]
        public List<Attendee> Attendees { get; set; }
    }

    /// <summary>
    /// One participant: role and status travel as attributes, the contact details as child
    /// elements.
    /// </summary>
    public class Attendee
    {
        [XmlAttribute(AttributeName = "role")]
        public string Role { get; set; }

        [XmlAttribute(AttributeName = "status")]
        public string Status { get; set; }

        [XmlElement(ElementName = "name", IsNullable = true)]
        public string Name { get; set; }

        [XmlElement(ElementName = "email")]
        public string Email { get; set; }

        [XmlElement(ElementName = "phone",IsNullable = true)]
        public string Phone { get; set; }
    }
}
