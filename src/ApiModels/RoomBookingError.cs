/*
 * Enumerates room booking error codes, each serialized by XmlEnum as the same number in text, such
 * as Conflict written as 1200.
 */
using System.Xml.Serialization;

namespace ExchangeCloudConnector.ApiModels
{
    public enum RoomBookingError
    {
        [XmlEnum("100")]
        CommandNotFound = 100,
        [XmlEnum("101")]
        MissingParameter = 101,
        [XmlEnum("102")]
        IncorrectParameter = 102, 
        [XmlEnum("103")]
        FailedToOpenCalendar = 103,
        [XmlEnum("1100")]
        IncorrectDate = 1100,
        [XmlEnum("1200")]
        Conflict = 1200,
        [XmlEnum("1300")]
        UnknownBooking = 1300,
    }
}
