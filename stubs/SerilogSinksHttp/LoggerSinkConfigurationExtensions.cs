// Stand-in for Serilog.Sinks.Http (package not served), written from this program's callers:
// a durable HTTP sink. Each event is appended to a daily buffer file (one JSON line each) and the
// events are posted in batches as a JSON array to the request URI through the given client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Serilog.Configuration;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Json;
using Serilog.Sinks.PeriodicBatching;

namespace Serilog
{
    /// <summary>
    /// Stub of the durable HTTP sink: each batch is appended to a dated buffer file and posted at
    /// once as a JSON array, whereas the package writes events to size-rolled buffer files and
    /// ships them from there in the background.
    /// </summary>
    public static class LoggerSinkConfigurationExtensions
    {
        /// <summary>
        /// The buffer size limit, sharing and retained-count arguments are ignored here, while the
        /// package uses them to cap, share and prune its buffer files.
        /// </summary>
        public static LoggerConfiguration DurableHttpUsingFileSizeRolledBuffers(
            this LoggerSinkConfiguration sinkConfiguration,
            string requestUri,
            string bufferBaseFileName = "Buffer",
            long? bufferFileSizeLimitBytes = null,
            bool bufferFileShared = false,
            int? retainedBufferFileCountLimit = 31,
            int? logEventsInBatchLimit = 1000,
            Sinks.Http.IHttpClient httpClient = null,
            ITextFormatter textFormatter = null)
        {
            var sink = new DurableHttpSink(requestUri, bufferBaseFileName, httpClient, textFormatter ?? new JsonFormatter());
            var options = new PeriodicBatchingSinkOptions { BatchSizeLimit = logEventsInBatchLimit ?? 1000, Period = TimeSpan.FromSeconds(2) };
            return sinkConfiguration.Sink(new PeriodicBatchingSink(sink, options));
        }

        private class DurableHttpSink : IBatchedLogEventSink, IDisposable
        {
            private readonly string requestUri;
            private readonly string bufferBaseFileName;
            private readonly Sinks.Http.IHttpClient httpClient;
            private readonly ITextFormatter textFormatter;

            public DurableHttpSink(string requestUri, string bufferBaseFileName, Sinks.Http.IHttpClient httpClient, ITextFormatter textFormatter)
            {
                this.requestUri = requestUri;
                this.bufferBaseFileName = bufferBaseFileName;
                this.httpClient = httpClient ?? new Sinks.Http.HttpClients.JsonHttpClient(new System.Net.Http.HttpClient());
                this.textFormatter = textFormatter;
            }

            public async Task EmitBatchAsync(IEnumerable<LogEvent> batch)
            {
                var lines = batch.Select(e =>
                {
                    var writer = new StringWriter();
                    textFormatter.Format(e, writer);
                    return writer.ToString().Trim();
                }).ToList();

                var bufferFile = $"{bufferBaseFileName}-{DateTime.Now:yyyyMMdd}.json";
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(bufferFile)));
                File.AppendAllLines(bufferFile, lines);

                var payload = new MemoryStream(Encoding.UTF8.GetBytes("[" + string.Join(",", lines) + "]"));
                var response = await httpClient.PostAsync(requestUri, payload);
                response.EnsureSuccessStatusCode();
            }

            public Task OnEmptyBatchAsync()
            {
                return Task.CompletedTask;
            }

            public void Dispose()
            {
                httpClient.Dispose();
            }
        }
    }
}
