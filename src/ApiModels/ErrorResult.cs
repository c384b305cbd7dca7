/*
 * Builds the XML error reply. The constructor stamps the current date and time, BookingError adds
 * a booking-specific result code, and DebugInfo adds a debug element carrying the command, method,
 * information and description texts.
 */
using System;
using System.Xml.Serialization;
using ExchangeCloudConnector.Helpers;

namespace ExchangeCloudConnector.ApiModels
{
    [XmlRoot(ElementName = "result", Namespace = "http://www.eltafen.com/kwe/1.0/")]
    public class ErrorResult : ResultBase
    {
        /// <summary>
        /// Passes a null time zone to the date and time helpers because the parameterless
        /// constructor has no request to take one from; both values come from a single clock read.
        /// </summary>
        public ErrorResult()
        {
            var now = DateTime.Now;
            Date = now.RoomWizardDate(null);
            Time = now.RoomWizardTime(null);
        }

        [XmlElement(ElementName="result_code", Namespace = "http://www.eltafen.com/rb/1.0/")]
        public RoomBookingError? BookingError { get; set; }

        [XmlElement(ElementName = "debug")]
        public DebugInfo DebugInfo { get; set; }
    }
    
    public class DebugInfo
    {
        [XmlElement(ElementName = "command")]
        public string Command { get; set; }

        [XmlElement(ElementName = "method")]
        public string Method { get; set; }

        [XmlElement(ElementName = "information")]
        public string Info { get; set; }

        [XmlElement(ElementName = "description")]
        public string Desc { get; set; }
    }
}
