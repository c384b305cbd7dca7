/*
 * Groups one room's bookings for XML output: room_id is written as an attribute and each Booking
 * as a repeated booking element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ExchangeCloudConnector.ApiModels
{
    public class BookingsCollection
    {
        [XmlAttribute(AttributeName = "room_id")]
        public string RoomId { get; set; }

        [XmlElement(ElementName = "booking")]
        public List<Booking> Bookings { get; set; }
    }
}
