/*
 * Contract for listing local IPv4 addresses with their external addresses.
 */
using DorneNia.Types;
using System.Collections.Generic;

namespace LordeZa
{
    public interface IAddressLookupService
    {
        List<IpAddressInfo> GetAddresses(string externalLookupUrl, int timeoutinms = 500);
    }
}
