// Stand-in for Serilog.Sinks.Http (package not served), written from this program's callers:
// posts a JSON payload through the HttpClient it is given.
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace Serilog.Sinks.Http.HttpClients
{
    public class JsonHttpClient : IHttpClient
    {
        private readonly HttpClient httpClient;

        public JsonHttpClient(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        public virtual void Configure(IConfiguration configuration)
        {
        }

        public virtual Task<HttpResponseMessage> PostAsync(string requestUri, Stream contentStream)
        {
            var content = new StreamContent(contentStream);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return httpClient.PostAsync(requestUri, content);
        }

        public virtual void Dispose()
        {
            httpClient.Dispose();
        }
    }
}
