/*
 * Builds the XML reply for the about command, naming this connector and its version and stamping
 * it with the current date and time. Current formats the local clock through the date and time
 * helper extensions for the given time zone and always reports an Ok result code. Connector is the
 * nested element that holds the name, short name and version strings.
 */
using System;
using System.Xml.Serialization;
using ExchangeCloudConnector.Helpers;

namespace ExchangeCloudConnector.ApiModels
{
    [XmlRoot(ElementName = "result", Namespace = "http://www.eltafen.com/kwe/1.0/")]
    public class AboutResult : ResultBase
    {
        public const string SHORT_NAME_FORMAT = "RW_Exchange_{0}";
        public const string VERSION = "5.1.1";
        public const string NAME = "RoomWizard Exchange Connector";

        [XmlElement(ElementName = "connector")]
        public Connector Connector { get; set; }


        /// <summary>
        /// The short name is SHORT_NAME_FORMAT filled with VERSION, so it reads
        /// "RW_Exchange_5.1.1". Date and Time come from a single DateTime.Now read, so they cannot
        /// fall on different sides of a clock tick.
        /// </summary>
        public static AboutResult Current(string timeZone)
        {
            var now = DateTime.Now;
            return new AboutResult
                {
                    ResultCode = ApiStatusCode.Ok,
                    Date = now.RoomWizardDate(timeZone),
                    Time = now.RoomWizardTime(timeZone),
                    Connector = new Connector {Name = NAME, Version = VERSION, ShortName = string.Format(SHORT_NAME_FORMAT, VERSION)}
                };
        }
    }

    public class Connector
    {
        [XmlElement(ElementName ="name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "short")]
        public string ShortName { get; set; }

        [XmlElement(ElementName = "version")]
        public string Version { get; set; }
    }
}
