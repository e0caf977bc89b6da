/*
 * Sets up two logging stacks. log4net is configured from a config file, with the log path passed
 * in through a global property. The global Serilog logger gets optional Elasticsearch, Application
 * Insights and Azure DocumentDB sinks, each enriched with Component and Version. The cached
 * Version is also read by LocalSerilogLogger.
 */
using Microsoft.ApplicationInsights;
using Microsoft.Azure.Documents.Client;
using Serilog;
using Serilog.Sinks.Elasticsearch;
using System;
using System.Linq;
using System.Reflection;

namespace DorneNia.Logging
{
    /// <summary>
    /// Connection and retention settings for the DocumentDB sink; DefaultTtl becomes the stored
    /// documents' time to live.
    /// </summary>
    public class AzureDocumentDbSerilogSinksData
    {
        public Uri EndpointUri { get; set; }
        public string AuthrizationKey { get; set; }
        public TimeSpan DefaultTtl { get; set; }
    }

    public class LogHelper
    {
        static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Initialize logger. Use this method at startup of application.
        /// </summary>
        /// <param name="logfile">Log filename : i.e. C:\path_to_log\logfile.log</param>       
        public static void Initialize(String logfile, bool isWeb = false)
        {
            var basePath = System.AppDomain.CurrentDomain.BaseDirectory;
            // Web hosts look under bin\Logging, other hosts under Logging, both relative to the
            // base directory.
            var logFileConfig = isWeb ? System.IO.Path.Combine(basePath, "bin", "Logging", "log4net.config") : System.IO.Path.Combine(basePath, "Logging", "log4net.config");

            // Set before Configure so the configuration can use the path when it is read.
            log4net.GlobalContext.Properties["logFileLocation"] = logfile;

            if (System.IO.File.Exists(logFileConfig))
            {
                log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo(logFileConfig));
            }
            else
            {
                // Without the file, log4net reads its configuration from the application config.
                log4net.Config.XmlConfigurator.Configure();
            }
        }

        private static string version;

        private static string elasticSearchConnection;
        private static string component;

        public static string Version
        {
            get
            {
                if (string.IsNullOrEmpty(version))
                {
                    // This is the version of the assembly that holds LogHelper, read once and then
                    // cached.
                    version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                return version;
            }
        }


        public static void InitializeSerilog(string esConnectionString, string componentToSetup, string azureApplicationInsightsInstrumentationKey = null, AzureDocumentDbSerilogSinksData azureDocumentDbSerilogSinksData = null)
        {
            // A repeat call with the same connection and component is ignored even if the insights
            // key or DocumentDB data differ. While both fields are still null, a first call with
            // null connection and component also returns here.
            if (elasticSearchConnection == esConnectionString && component == componentToSetup)
            {
                return;
            }
            component = componentToSetup;
            elasticSearchConnection = esConnectionString;
            // The new values are recorded before this check, so a call with no sinks leaves the
            // global logger untouched but still counts for the repeat check above.
            if (string.IsNullOrWhiteSpace(esConnectionString) && string.IsNullOrWhiteSpace(azureApplicationInsightsInstrumentationKey) && azureDocumentDbSerilogSinksData == null)
            {
                return;
            }

            LoggerConfiguration loggerConfiguration = new LoggerConfiguration()
                .Enrich.WithProperty("Component", component)
                .Enrich.WithProperty("Version", Version)
                .Enrich.FromLogContext();

            if (!string.IsNullOrWhiteSpace(esConnectionString))
            {
                // Several nodes are separated by ';', and each must be a valid absolute URI or the
                // Uri constructor throws. Events are buffered to files under
                // LocalApplicationData\Calvevel\SerilogBuffer.
                ElasticsearchSinkOptions elasticsearchSinkOptions = new ElasticsearchSinkOptions(esConnectionString.Split(';').Select(c => new Uri(c)).ToList())
                {
                    AutoRegisterTemplate = false,  //Check following documentation - https://github.com/serilog-contrib/serilog-sinks-elasticsearch/issues/292
                    BufferBaseFilename = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), $@"Calvevel\SerilogBuffer\{component}-Buffer"),
                };

                loggerConfiguration = loggerConfiguration.WriteTo.Elasticsearch(elasticsearchSinkOptions);
            }

            if (!string.IsNullOrWhiteSpace(azureApplicationInsightsInstrumentationKey))
            {
                // TelemetryConverter.Events sends each log event as an Application Insights event.
                loggerConfiguration = loggerConfiguration.WriteTo.ApplicationInsights(new TelemetryClient { InstrumentationKey = azureApplicationInsightsInstrumentationKey }, TelemetryConverter.Events);
            }

            if (azureDocumentDbSerilogSinksData != null)
            {
                // Writes to database "Diagnostics", collection "Logs" over HTTPS. The minimum
                // level is Verbose, so every level is stored.
                loggerConfiguration = loggerConfiguration.WriteTo.AzureDocumentDB(
                    azureDocumentDbSerilogSinksData.EndpointUri, 
                    azureDocumentDbSerilogSinksData.AuthrizationKey,
                    "Diagnostics", 
                    "Logs", 
                    Serilog.Events.LogEventLevel.Verbose, 
                    null,
                    true,
                    Protocol.Https,
                    azureDocumentDbSerilogSinksData.DefaultTtl, 
                    25000, 
                    100);
            }

            // Replaces the global logger; the previous one is not disposed or flushed here.
            Serilog.Log.Logger = loggerConfiguration.CreateLogger();
        }
    }

}
