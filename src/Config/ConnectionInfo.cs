/*
 * Plain holder for Exchange login credentials, the EWS server URL and an auto-discovery switch.
 */
namespace ExchangeCloudConnector.Config
{
    public class ConnectionInfo
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string EwsServerUrl { get; set; }
        public bool EnableAutoDiscovery { get; set; }
    }

}
