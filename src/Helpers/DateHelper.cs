/*
 * Converts between DateTime values and the RoomWizard form of separate date strings ("yyyyMMdd")
 * and time strings ("HHmmss"), optionally shifting between the server's local time and a named
 * time zone. Formatting shifts server time into the zone before formatting, and parsing shifts the
 * parsed value back out of the zone, so both directions use the same pair of offset helpers. Zone
 * names are mapped to system time zone ids through an XML file that is loaded into a static
 * navigator on first use and reused afterwards.
 */
using System;
using System.Xml.XPath;

namespace ExchangeCloudConnector.Helpers
{
    public static class DateHelper
    {
        public const string RoomWizardDateFormat = "yyyyMMdd";
        public const string RoomWizardTimeFormat = "HHmmss";
        /// <summary>
        /// Created lazily by GetTimeZoneStandardName and shared by every caller; it stays null if
        /// loading the file fails, so the next lookup tries again.
        /// </summary>
        private static XPathNavigator navigator;

        /// <summary>
        /// A null or empty timeZone formats the value unchanged, as server local time.
        /// </summary>
        public static string RoomWizardDate(this DateTime dateTime, string timeZone = null)
        {
            if (!string.IsNullOrEmpty(timeZone))
            {
                return AdjustToTimeZone(dateTime, timeZone).ToString(RoomWizardDateFormat);
            }

            return dateTime.ToString(RoomWizardDateFormat);
        }

        public static string RoomWizardTime(this DateTime dateTime, string timeZone = null)
        {
            if (!string.IsNullOrEmpty(timeZone))
            {
                return AdjustToTimeZone(dateTime, timeZone).ToString(RoomWizardTimeFormat);
            }

            return dateTime.ToString(RoomWizardTimeFormat);
        }

        /// <summary>
        /// Returns null when either part is null. "today" and "now" stand for the current server
        /// time rendered in the given zone, so after the shift back they give the server's current
        /// date or time. The two parts are joined and parsed as one 14-character value, e.g. an
        /// 8-digit date plus "143000" gives 14:30:00 on that day; a value that does not fit becomes
        /// DateFormatException.
        /// </summary>
        public static DateTime? ConvertFromRoomWizard(string date, string time, string timeZone = null)
        {
            if (date == null || time == null)
            {
                return null;
            }

            if (date == "today")
            {
                date = RoomWizardDate(DateTime.Now, timeZone);
            }

            if (time == "now")
            {
                time = RoomWizardTime(DateTime.Now, timeZone);
            }

            var dateTimeString = string.Format("{0}{1}", date, time);
            var format = string.Format("{0}{1}", RoomWizardDateFormat, RoomWizardTimeFormat);
            DateTime dateTime;

            try
            {
                dateTime = DateTime.ParseExact(dateTimeString, format, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (ArgumentNullException e)
            {
                throw new DateFormatException("No string given for date conversion", e);
            }
            catch (FormatException e)
            {
                throw new DateFormatException("Invalid string given for date conversion", e);
            }

            if (!string.IsNullOrEmpty(timeZone))
            {
                dateTime = AdjustFromTimeZone(dateTime, timeZone);
            }

            return dateTime;
        }

        // Takes a date and time for the given time zone and converts it to the server's time
        public static DateTime AdjustFromTimeZone(DateTime dateTime, string timeZoneName)
        {
            // The offset is the server's UTC offset minus the zone's, both taken at this instant;
            // e.g. a server at UTC+0 and a zone at UTC-8 give +8h, so 09:00 in the zone becomes
            // 17:00 on the server.
            var utcOffset = TimeZoneInfo.FindSystemTimeZoneById(GetTimeZoneStandardName(timeZoneName)).GetUtcOffset(dateTime);
            var offset = TimeZoneInfo.Local.GetUtcOffset(dateTime) - utcOffset;
            return dateTime.Add(offset);
        }

        // Takes a date and time for the server and converts it to the given time zone
        public static DateTime AdjustToTimeZone(DateTime dateTime, string timeZoneName)
        {
            // Inverse of AdjustFromTimeZone: the same offset is subtracted, so with the same zones
            // 17:00 on the server becomes 09:00 in the zone.
            var utcOffset = TimeZoneInfo.FindSystemTimeZoneById(GetTimeZoneStandardName(timeZoneName)).GetUtcOffset(dateTime);
            var offset = TimeZoneInfo.Local.GetUtcOffset(dateTime) - utcOffset;
            return dateTime.Subtract(offset);
        }

        

        // Converts the name of a time zone (e.g. "Pacific Standard Time") to its standard name
        public static string GetTimeZoneStandardName(string timeZoneName)
        {
            // An empty name skips the lookup and yields "UTC".
            var result = "UTC";

            try
            {
                if (navigator == null)
                {
                    // The path is built from the application base directory, so the file must be
                    // deployed under Resources beside the application.
                    var document = new XPathDocument(AppDomain.CurrentDomain.BaseDirectory + "\\Resources\\Languages.xml");
                    navigator = document.CreateNavigator();
                }

                if (timeZoneName != string.Empty)
                {
                    // A single quote would close the quoted literal in the XPath expression below,
                    // so such names are rejected before the query is built.
                    if (timeZoneName.Contains("'"))
                    {
                        throw new ArgumentException("Time zone name contains invalid characters");
                    }

                    // When no Zone element matches, SelectSingleNode yields null and the
                    // GetAttribute call throws; the "Std" attribute is the id the offset helpers
                    // pass to FindSystemTimeZoneById.
                    result = navigator.SelectSingleNode("Languages/Language[@Name='English']/TimeZones/Zone[@Name='" + timeZoneName + "']").GetAttribute("Std", "");
                }
            }
            catch (Exception e)
            {
                // Every failure here, including a missing file, a null name or a rejected quote,
                // is rethrown as InvalidTimeZoneException with the original as inner exception.
                throw new InvalidTimeZoneException("Invalid time zone given: " + timeZoneName, e);
            }
            
            return result;
        }
    }

    /// <summary>
    /// Raised by ConvertFromRoomWizard when the joined date and time do not match the expected
    /// pattern.
    /// </summary>
    public class DateFormatException : Exception
    {
        public DateFormatException(string message) : base(message) {}
        public DateFormatException(string message, Exception innerException) : base(message, innerException) {}
    }
}
