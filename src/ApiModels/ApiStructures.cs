/*
 * Declares the XML shapes shared by API results: a base result element carrying date, time and
 * status code, plus enums whose XmlEnum names fix the text written for each value.
 */
using System.Xml.Serialization;

namespace ExchangeCloudConnector.ApiModels
{
    [XmlRoot(ElementName = "result", Namespace = RESULT_NAMESPACE_URI)]
    public class ResultBase
    {
        public const string RESULT_NAMESPACE_URI = "http://www.eltafen.com/kwe/1.0/";
        public const string RESULT_NAMESPACE = "kwe";
        public const string BOOKING_NAMESPACE_URI = "http://www.eltafen.com/rb/1.0/";
        public const string BOOKING_NAMESPACE = "rb";


        /// <summary>
        /// XmlSerializer writes these prefix-to-URI pairs as namespace declarations on the result
        /// element, so the output uses the two short prefixes set up in the constructor.
        /// </summary>
        [XmlNamespaceDeclarations]
        public XmlSerializerNamespaces xmlns;

        public ResultBase()
        {
            xmlns = new XmlSerializerNamespaces();
            xmlns.Add(RESULT_NAMESPACE, RESULT_NAMESPACE_URI);
            xmlns.Add(BOOKING_NAMESPACE, BOOKING_NAMESPACE_URI);
        }


        [XmlElement(ElementName="date")]
        public string Date { get; set; }

        [XmlElement(ElementName="time")]
        public string Time { get; set; }

        /// <summary>
        /// Nullable, so a result can be built or read with no status code at all.
        /// </summary>
        [XmlElement(ElementName="result_code")]
        public ApiStatusCode? ResultCode { get; set; }
    }

    public enum ApiFlag
    {
        [XmlEnum("N")]
        No = 0,
        [XmlEnum("Y")]
        Yes = 1
    }

    public enum ApiStatusCode
    {
        [XmlEnum("0")]
        Ok = 0,
        [XmlEnum("1")]
        UnknownError = 1,
        [XmlEnum("2")]
        ApplicationError = 2,
        [XmlEnum("3")]
        UnsupportedCharSet = 3
    }

}
