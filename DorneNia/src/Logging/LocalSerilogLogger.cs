/*
 * A per-customer file logging facade. Until Initialize sets a component name, every log call is
 * silently dropped. SetupMapping ties an alias to a file name and subfolder. Each call then gets a
 * cached Serilog logger per file name, and unmapped aliases go to "general". Files roll hourly
 * under LocalApplicationData\Calvevel\Log in the layout that ServiceLogFileParser reads.
 */
using DorneNia.Extensions;
using Serilog;
using System;
using System.Collections.Generic;

namespace DorneNia.Logging
{
    public static class LocalSerilogLogger
    {
        private static string component;
        /// <summary>
        /// Keyed by file name rather than alias, so aliases mapped to the same Name share one
        /// logger, and its folder is fixed when it is first created.
        /// </summary>
        private static Dictionary<string, ILogger> localCustomerLoggers = new Dictionary<string, ILogger>();
        private static Dictionary<string, NameAndFolder> aliasToName= new Dictionary<string, NameAndFolder>();

        public static void Initialize(string componentName)
        {
            component = componentName;
        }

        /// <summary>
        /// Blank aliases, null mappings and repeated aliases are ignored, so the first mapping
        /// wins. An alias that logs before it is mapped writes to the general file.
        /// </summary>
        public static void SetupMapping(string alias, NameAndFolder nameAndFolder)
        {
            if (!String.IsNullOrWhiteSpace(alias) && nameAndFolder != null && !aliasToName.ContainsKey(alias))
            {
                aliasToName[alias] = nameAndFolder;
            }
        }

        /// <summary>
        /// msg is a Serilog message template filled from paramValues.
        /// </summary>
        public static void Debug(string customerAlias, string msg, params object[] paramValues)
        {
            if (String.IsNullOrWhiteSpace(component)) return;
            GetLogger(customerAlias)?.Debug(msg, paramValues);
        }

        public static void Information(string customerAlias, string msg, params object[] paramValues)
        {
            if (String.IsNullOrWhiteSpace(component)) return;
            GetLogger(customerAlias)?.Information(msg, paramValues);
        }

        public static void Warning(string customerAlias, string msg, params object[] paramValues)
        {
            if (String.IsNullOrWhiteSpace(component)) return;
            GetLogger(customerAlias)?.Warning(msg, paramValues);
        }

        public static void Warning(Exception ex, string customerAlias, string msg, params object[] paramValues)
        {
            if (String.IsNullOrWhiteSpace(component)) return;
            GetLogger(customerAlias)?.Warning(ex, msg, paramValues);
        }

        public static void Error(Exception ex, string customerAlias, string msg, params object[] paramValues)
        {
            if (String.IsNullOrWhiteSpace(component)) return;
            GetLogger(customerAlias)?.Error(ex, msg, paramValues);
        }

        public static void Error(string customerAlias, string msg, params object[] paramValues)
        {
            if (String.IsNullOrWhiteSpace(component)) return;
            GetLogger(customerAlias)?.Error(msg, paramValues);
        }

        public static void Fatal(Exception ex, string customerAlias, string msg, params object[] paramValues)
        {
            if (String.IsNullOrWhiteSpace(component)) return;
            GetLogger(customerAlias)?.Fatal(ex, msg, paramValues);
        }

        private static ILogger GetLogger(string customerAlias)
        {
            // Example with component "IXNEBEXService": alias mapped to Name "north" and SubFolder
            // "n1" writes to Log\n1\IXNEBEXService-north-{Hour}.log. A null or unmapped alias
            // writes to Log\IXNEBEXServiceGeneral\IXNEBEXService-general-{Hour}.log.
            string filePart = customerAlias != null && aliasToName.ContainsKey(customerAlias) ? aliasToName[customerAlias].Name : "general";
            string subFolder = customerAlias != null && aliasToName.ContainsKey(customerAlias) ? aliasToName[customerAlias].SubFolder : null;

            if (!localCustomerLoggers.ContainsKey(filePart))
            {
                string folderPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calvevel", "Log");
                // Because we didn't have full customer alias on the general log on installation we are using the general log

                if (filePart == "general")
                {
                    folderPath = System.IO.Path.Combine(folderPath, $"{component}General");
                }

                if (!string.IsNullOrWhiteSpace(subFolder))
                {
                    folderPath = System.IO.Path.Combine(folderPath, subFolder);
                }

                // The doubled braces produce a literal {Hour} placeholder, which the rolling sink
                // fills with the hour stamp.
                string fileName = $"{component}-{filePart}-{{Hour}}.log";

                // The minimum level is Information, so Debug calls write nothing here. There are
                // no size or file-count limits, and shared mode lets several processes write the
                // same file.
                localCustomerLoggers[filePart] = new LoggerConfiguration()
                    .Enrich.With(new ThreadIdEnricher())
                    .Enrich.WithProperty("Version", LogHelper.Version)
                    .WriteTo.RollingFile(
                        System.IO.Path.Combine(folderPath, fileName),
                        Serilog.Events.LogEventLevel.Information,
                        "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{ThreadID}] [{Version}] [{Level}] {Message}{NewLine}{Exception}",
                        fileSizeLimitBytes: null,
                        retainedFileCountLimit: null,
                        shared: true)
                    .CreateLogger();
            }

            return localCustomerLoggers[filePart];
        }
    }

    /// <summary>
    /// Adds the current managed thread id padded to four digits, so 7 becomes "0007", which matches
    /// the parser's thread group. An existing ThreadID property is kept.
    /// </summary>
    public class ThreadIdEnricher : Serilog.Core.ILogEventEnricher
    {
        public void Enrich(Serilog.Events.LogEvent logEvent, Serilog.Core.ILogEventPropertyFactory propertyFactory)
        {
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ThreadID", System.Threading.Thread.CurrentThread.ManagedThreadId.ToString("D4")));
        }
    }
}
