/*
 * A local and external IP address pair with an optional default flag.
 */
namespace DorneNia.Types
{
  public class IpAddressInfo
  {
    public string LocalIpAddress { get; set; }
    public string ExternalIpAddress { get; set; }
    public bool? IsDefault { get; set; }
  }
}
