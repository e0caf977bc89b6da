/*
 * Lists the machine's IPv4 addresses and, when a lookup URL is given, asks that URL from each
 * address which external address it sees. Each IPv4 address yields one IpAddressInfo. A failed or
 * late request is logged and leaves only the local address filled in. A last request, not bound to
 * any address, then marks the entry with the matching external address as the default.
 */
using DorneNia.Exceptions;
using DorneNia.Types;
using DalraRix;
using RestSharp;
using System;
using System.Collections.Generic;
using DorneNia.Container;
using DorneNia.Logging;
using System.Linq;
using DorneNia.Extensions;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace LordeZa
{
    [Service(typeof(IAddressLookupService))]
    public class AddressLookupService : IAddressLookupService
    {
        public List<IpAddressInfo> GetAddresses(string externalLookupUrl,int timeoutinms = 500)
        {
            List<IpAddressInfo> results = new List<IpAddressInfo>();
            // Addresses come from resolving the host's own name, not from listing network
            // interfaces.
            foreach (IPAddress i in  Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (i.AddressFamily == AddressFamily.InterNetwork)
                {
                    // it's interNetwork address
                    if (!string.IsNullOrWhiteSpace(externalLookupUrl))
                    {
                        try
                        {
                            // Binding to this local address sends the request out from it, so the
                            // reply gives the external address for that source.
                            Task<RestResponse<string>> t = RestSharpHelper.Create(externalLookupUrl, timeout: TimeSpan.FromMilliseconds(timeoutinms), bindAddress: i).ExecuteAsync<string>(new RestRequest("", Method.Get));
                            // Each request blocks for up to timeoutinms. With two IPv4 addresses
                            // and 500 ms, the whole call can take about 1500 ms, counting the
                            // default request.
                            t.Wait(timeoutinms);
                            if (!t.IsCompleted)
                                throw new Exception("Task not complete within time");
                            // Removes literal backslash escape text from the body, then trims
                            // whitespace.
                            string resp = t.Result.Content?.Replace("\\r\\n", "")?.Replace(@"\n", "")?.Trim();
                            results.Add(new IpAddressInfo() { ExternalIpAddress = resp, LocalIpAddress = i.ToString() });
                        }
                        catch (Exception e)
                        {
                            LocalSerilogLogger.Error(e, null, "Failed to lookup External IpAdresses");
                            // A result is still added, so every IPv4 address appears exactly once.
                            results.Add(new IpAddressInfo() { LocalIpAddress = i.ToString() });
                        }
                    }
                    else
                        results.Add(new IpAddressInfo() { LocalIpAddress = i.ToString() });
                }
            }
            if (!string.IsNullOrWhiteSpace(externalLookupUrl))
            {
                try
                {
                    Task<RestResponse<string>> t = RestSharpHelper.Create(externalLookupUrl, timeout: TimeSpan.FromMilliseconds(timeoutinms)).ExecuteAsync<string>(new RestRequest("", Method.Get));
                    t.Wait(timeoutinms);
                    if (!t.IsCompleted)
                        throw new Exception("Task not complete within time");
                    string defaultExternalIp = t.Result.Content?.Replace("\\r\\n", "")?.Replace(@"\n", "")?.Trim();
                    // Only the first entry with the same external address is flagged.
                    IpAddressInfo defaultIP = results.FirstOrDefault(r => r.ExternalIpAddress == defaultExternalIp);
                    if (defaultIP != null)
                        defaultIP.IsDefault = true;
                }
                catch (Exception e)
                {
                    LocalSerilogLogger.Error(e, null, "Failed to determine default ip address");
                }
            }
            return results;
        }
    }
}
