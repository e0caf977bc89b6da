namespace DorneNia.Types
{
    /// <summary>
    /// Same fields as MitdkConnectionInfo, kept as a separate type.
    /// </summary>
    public class NgDpConnectionInfo
    {
        public string Cvr { get; set; }
        public string SenderSystemApiKey { get; set; }
        public string ReceiverSystemApiKey { get; set; }
        public string Url { get; set; }
        public string ClientCertThumbPrint { get; set; }
        public string LocalNetworkIpAddress { get; set; }
    }

    public class NgDpDomainReplacementItem
    {
        public string FromDomain { get; set; }
        public string ToDomain { get; set; }
    }
}
