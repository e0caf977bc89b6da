/*
 * Carries connection settings: a CVR, sender and receiver API keys, a URL, a client certificate
 * thumbprint and a local IP address. It holds no logic.
 */
namespace DorneNia.Types
{
    public class MitdkConnectionInfo
    {
        public string Cvr { get; set; }
        public string SenderSystemApiKey { get; set; }
        public string ReceiverSystemApiKey { get; set; }
        public string Url { get; set; }
        public string ClientCertThumbPrint { get; set; }
        public string LocalNetworkIpAddress { get; set; }
    }
}
