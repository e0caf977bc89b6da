// Plain stand-in for the Serilog.Sinks.AzureDocumentDB package (not served). Azure DocumentDB is a
// host that is not rebuilt here: the sink takes the events and sends them nowhere.
using System;
using Microsoft.Azure.Documents.Client;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog
{
    public static class LoggerConfigurationAzureDocumentDBExtensions
    {
        public static LoggerConfiguration AzureDocumentDB(this LoggerSinkConfiguration loggerConfiguration, Uri endpointUri, string authorizationKey,
            string databaseName, string collectionName, LogEventLevel restrictedToMinimumLevel, IFormatProvider formatProvider,
            bool storeTimestampInUtc, Protocol connectionProtocol, TimeSpan? timeToLive, int logBufferSize, int batchSize)
        {
            return loggerConfiguration.Sink(new AzureDocumentDBSink(), restrictedToMinimumLevel);
        }

        private class AzureDocumentDBSink : ILogEventSink
        {
            public void Emit(LogEvent logEvent)
            {
            }
        }
    }
}
