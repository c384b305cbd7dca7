/*
 * Result of a get-bookings query. Bookings is marked IsNullable, so a null collection is written
 * as a nil bookings element rather than being left out.
 */
using System.Xml.Serialization;

namespace ExchangeCloudConnector.ApiModels
{
    [XmlRoot(ElementName = "result", Namespace = "http://www.eltafen.com/kwe/1.0/")]
    public class GetBookingsResult : ResultBase
    {
        [XmlElement(ElementName = "bookings", Namespace = "http://www.eltafen.com/rb/1.0/", IsNullable = true)]
        public BookingsCollection Bookings { get; set; }
    }
}
