/*
 * Converts ApiFlag values to and from the single-letter Y/N strings.
 */
namespace ExchangeCloudConnector.ApiModels
{
    public static class ApiFlagExtensions
    {
        public static string ToXmlString(this ApiFlag flag)
        {
            return flag == ApiFlag.Yes ? "Y":"N";
        }

        /// <summary>
        /// Only an exact "Y" yields Yes; null, empty, lowercase or any other text gives No.
        /// </summary>
        public static ApiFlag TryParse(this string value)
        {
            return value == "Y" ? ApiFlag.Yes : ApiFlag.No;
        }
    }
}
