using System.Reflection;
using DorneNia.Types;
using RentaRex;
using Flurl.Http;
using log4net;

namespace SydaFen.Service
{
    /// <summary>
    /// Signs in to the admin REST API and compares the client's version with the one the server
    /// offers for download.
    /// </summary>
    public class AccessAddInRestApiClient
    {
        private const string apiKeyHeader = "ApiKey";

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// True when the server's client version (GET admin/version, an integer) equals
        /// SydaFenInfo.Version of this client. Wrong credentials or an unreachable server throw.
        /// </summary>
        public bool CheckVersion()
        {
            var serverVersion = (App.RestApiUrl.Trim() + (App.RestApiUrl.Trim().EndsWith("/") ? "" : "/") + "admin/version")
                .WithBasicAuth(App.Username, App.Password)
                .WithHeader(apiKeyHeader, App.ApiKey)
                .WithTimeout(ConfigurationValues.GetTimeout())
                .GetJsonAsync<int>()
                .GetAwaiter().GetResult();

            Logger.Info($"Client version {SydaFenInfo.Version}, server offers version {serverVersion}");
            return serverVersion == SydaFenInfo.Version;
        }
    }
}
