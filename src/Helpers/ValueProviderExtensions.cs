/*
 * Reads a value provider key and returns its attempted value, or null when the key is absent.
 */
using System.Web.Mvc;

namespace ExchangeCloudConnector.Helpers
{
    public static class ValueProviderExtensions
    {
        public static string SafelyGetValue(this IValueProvider collection, string key)
        {
            ValueProviderResult valueProviderResult = collection.GetValue(key);
            return valueProviderResult != null ? valueProviderResult.AttemptedValue : null;
        }
    }
}
