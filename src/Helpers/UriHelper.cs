/*
 * Converts Base64 text to and from a form safe in URLs by swapping '+', '=' and '/' with '_', '-'
 * and '.'; for example "ab+/=" encodes to "ab_.-". This works in both directions because standard
 * Base64 never contains '_', '-' or '.'.
 */
namespace ExchangeCloudConnector.Helpers
{
    public static class UriHelper
    {
        public static string EncodeBase64String(this string base64String)
        {
            return base64String != null ? 
                base64String.Replace("+", "_").Replace("=", "-").Replace("/", ".") 
                : null;
        }

        public static string DecodeBase64String(string base64String)
        {
            return base64String != null ? 
                base64String.Replace("_", "+").Replace("-", "=").Replace(".", "/") 
                : null;
        }
    }
}
