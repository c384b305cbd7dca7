/*
 * Result of a delete command; BookingError adds a booking-specific result code, in a second XML
 * namespace, next to the base result fields.
 */
using System.Xml.Serialization;

namespace ExchangeCloudConnector.ApiModels
{
    [XmlRoot(ElementName = "result", Namespace = "http://www.eltafen.com/kwe/1.0/")]
    public class DeleteBookingResult : ResultBase
    {
        [XmlElement(ElementName = "result_code", Namespace = "http://www.eltafen.com/rb/1.0/")]
        public RoomBookingError? BookingError { get; set; }
    }
}
