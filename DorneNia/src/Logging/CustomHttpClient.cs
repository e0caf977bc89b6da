/*
 * Adapts the Serilog HTTP sink's client interface so every posted batch goes through a
 * JsonHttpClient. The underlying HttpClient carries a JSON Accept header plus TENANT-UUID and
 * ApiKey headers. The headers are set once in the constructor and reused for every request.
 * PostAsync only forwards, Configure ignores the configuration, and Dispose releases the wrapped
 * client.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Serilog.Sinks.Http;
using Serilog.Sinks.Http.HttpClients;

namespace DorneNia.Logging
{
    public class CustomHttpClient: IHttpClient
    {
        private JsonHttpClient jsonClient;

        public CustomHttpClient(string apiKey, string tenantUuid)
        {
            var httpClient = new HttpClient();
            // Clearing first leaves JSON as the only Accept value sent.
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            httpClient.DefaultRequestHeaders.Add("TENANT-UUID", tenantUuid);
            httpClient.DefaultRequestHeaders.Add("ApiKey", apiKey);
            jsonClient = new JsonHttpClient(httpClient);
        }


        public void Dispose()
        {
            jsonClient?.Dispose();
        }

        public void Configure(IConfiguration configuration)
        {
            
        }

        public Task<HttpResponseMessage> PostAsync(string requestUri, Stream stream)
        {
            return jsonClient.PostAsync(requestUri, stream);
        }
    }
}
