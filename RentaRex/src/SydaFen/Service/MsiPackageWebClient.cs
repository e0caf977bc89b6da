/*
 * A WebClient whose requests get a ten-minute timeout instead of the WebRequest default.
 */
using System;
using System.Net;

namespace SydaFen.Service
{
    public class MsiPackageWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri uri)
        {
            var w = base.GetWebRequest(uri);
            w.Timeout = (int)TimeSpan.FromMinutes(10).TotalMilliseconds;
            return w;
        }
    }
}
