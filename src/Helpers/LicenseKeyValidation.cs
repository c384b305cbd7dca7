/*
 * Enumerates license key check outcomes; Invalid is 0, so a default value reads as invalid.
 */
namespace ExchangeCloudConnector.Helpers
{
    public enum LicenseKeyValidation
    {
        Invalid=0,
        DemoExpired,
        Valid,
        ValidDemo,
    }
}
