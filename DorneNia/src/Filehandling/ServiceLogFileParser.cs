/*
 * Reads back the hourly log files that LocalSerilogLogger writes under
 * LocalApplicationData\Calvevel\Log. Files are chosen by name pattern, customer and hour stamp.
 * Their lines are grouped into entries: a line with the timestamp header starts an entry, and any
 * other line is appended to the open one. The public method searches the general folder first,
 * then each customer's subfolder, then the root folder. It stops once maxEntries is reached and
 * sorts the result by time.
 */
using DorneNia.Container;
using DorneNia.Extensions;
using DorneNia.Types;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DorneNia.Filehandling
{
    public class LogEntry
    {
        /// <summary>
        /// Stored in UTC.
        /// </summary>
        public DateTime Time { get; set; }
        public Int32 ThreadId { get; set; }
        public string LogLevel { get; set; }
        /// <summary>
        /// Holds the full header line, followed by any continuation lines.
        /// </summary>
        public string Message { get; set; }
        public string CustomerAlias { get; set; }
        public string CustomerName { get; set; }
        public string FilePath { get; set; }
        public string Version { get; set; }
    }

    [Service(typeof(IServiceLogFileParser))]
    public class ServiceLogFileParser : IServiceLogFileParser
    {
        /// <summary>
        /// Matches only IXNEBEXService files. It captures the name part and the yyyyMMddHH hour stamp.
        /// </summary>
        private Regex regex = new Regex(@"IXNEBEXService-([\S]+)-([\d]{10}).log");
        /// <summary>
        /// Mirrors LocalSerilogLogger's output template. The groups are timestamp with a '+'
        /// offset, four-digit thread id, four-part version and level.
        /// </summary>
        private Regex loglineRegex = new Regex(@"^([\d]{4}-[\d]{2}-[\d]{2} [\d]{2}:[\d]{2}:[\d]{2}.[\d]{3} \+[\d]{2}:[\d]{2}) \[([\d]{4})\] \[([\d]+.[\d]+.[\d]+.[\d]+)\] \[([^\]]+)\]");

        public List<LogEntry> GetLogEntries(DateTime from, DateTime to, List<Customer> customers, Int32 maxEntries)
        {
            List<LogEntry> entries = new List<LogEntry>();
            string logFileDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calvevel", "Log");

            // A customer with a null alias stands for the general log folder.
            Customer defaultCustomer = customers.FirstOrDefault(c => c.Alias == null);

            if (defaultCustomer != null)
            {
                string defaultLogFileDirectory = Path.Combine(logFileDirectory, "IXNEBEXServiceGeneral");

                if (Directory.Exists(defaultLogFileDirectory))
                {
                    // The running count is passed down so each pass stops when the overall total
                    // reaches the cap.
                    entries.AddRange(GetLogEntries(from, to, defaultLogFileDirectory, new List<Customer>() { defaultCustomer }, entries.Count, maxEntries));
                }

            }

            foreach (Customer customer in customers)
            {
                if (entries.Count >= maxEntries)
                {
                    break;
                }

                if (!string.IsNullOrWhiteSpace(customer.LogSubFolder))
                {
                    entries.AddRange(GetLogEntries(from, to, Path.Combine(logFileDirectory, customer.LogSubFolder), new List<Customer>() { customer }, entries.Count, maxEntries));
                }
            }


            if (entries.Count < maxEntries)
            {
                // EnumerateFiles reads only the top folder, so files in the subfolders above are
                // not read again here.
                entries.AddRange(GetLogEntries(from, to, logFileDirectory, customers, entries.Count, maxEntries));
            }

            // Sorting happens after the cap. Which entries are kept therefore depends on folder
            // and file order, not on time.
            return entries.OrderBy(e => e.Time).ToList();
        }

        /// <summary>
        /// The cap is checked only after an entry is added. With maxEntries of 1 or more, the
        /// combined total never exceeds it.
        /// </summary>
        private List<LogEntry> GetLogEntries(DateTime from, DateTime to, string path, List<Customer> customers, Int32 currentSize, Int32 maxEntries)
        {
            List<LogEntry> entries = new List<LogEntry>();
            if (!Directory.Exists(path))
            {
                return entries;
            }
            foreach (string filePath in Directory.EnumerateFiles(path))
            {
                Match match = regex.Match(filePath);

                if (match.Success)
                {
                    // The greedy name group can contain dashes; only the last ten digits before
                    // ".log" form the hour stamp.
                    string customerName = match.Groups[1].Value;
                    Customer currentCustomer = customers.FirstOrDefault(c => c.NameForFilePart.Equals(customerName, StringComparison.InvariantCultureIgnoreCase));

                    if (currentCustomer != null)
                    {

                        // The stamp is read as local time and converted to UTC. DateTime
                        // comparisons ignore Kind, so from and to must already be UTC. Example:
                        // from 10:20 and to 12:05 keep the files for hours 10, 11 and 12.
                        DateTime fileHourUTC = DateTime.SpecifyKind(DateTime.ParseExact(match.Groups[2].Value, "yyyyMMddHH", CultureInfo.InvariantCulture), DateTimeKind.Local).ToUniversalTime();

                        // if the file is as old as full hour is it being created within the time range we are looking at
                        if (!(fileHourUTC < from.Floor(TimeSpan.FromHours(1))) && !(fileHourUTC > to.Floor(TimeSpan.FromHours(1))))
                        {
                            LogEntry currentLogEntry = null;

                            foreach (string logLine in ReadAllLines(filePath))
                            {

                                Match logLineMatch = loglineRegex.Match(logLine);
                                if (logLineMatch.Success)
                                {
                                    // A new header closes the previous entry.
                                    if (currentLogEntry != null)
                                    {
                                        entries.Add(currentLogEntry);
                                        if (currentSize + entries.Count >= maxEntries)
                                        {
                                            return entries;
                                        }
                                        currentLogEntry = null;
                                    }

                                    // Parse honours the written offset and yields local time,
                                    // which is then converted to UTC.
                                    DateTime time = DateTime.SpecifyKind(DateTime.Parse(logLineMatch.Groups[1].Value), DateTimeKind.Local).ToUniversalTime();

                                    // Headers outside the range leave no open entry, so their
                                    // continuation lines are dropped too.
                                    if (!(time < from) && !(time > to))
                                    {
                                        Int32 threadId = int.Parse(logLineMatch.Groups[2].Value);
                                        string version = logLineMatch.Groups[3].Value;
                                        string loglevel = logLineMatch.Groups[4].Value;

                                        currentLogEntry = new LogEntry()
                                        {
                                            Time = time,
                                            LogLevel = loglevel,
                                            ThreadId = threadId,
                                            Version = version,
                                            CustomerAlias = currentCustomer?.Alias,
                                            CustomerName = currentCustomer?.Name,
                                            FilePath = filePath,
                                            Message = logLine
                                        };
                                    }

                                }
                                else if (currentLogEntry != null)
                                {
                                    // This is a multiline message, continoue onto the last recorded log entry
                                    currentLogEntry.Message = currentLogEntry.Message + Environment.NewLine + logLine;
                                }
                            }

                            // The last entry of a file is flushed here, because no further header
                            // will close it.
                            if (currentLogEntry != null)
                            {
                                entries.Add(currentLogEntry);
                                if (currentSize + entries.Count >= maxEntries)
                                {
                                    return entries;
                                }
                            }


                        }
                    }
                }
            }
            return entries;
        }

        static string[] ReadAllLines(string file)
        {
            // FileShare.ReadWrite allows reading while the shared logger still has the file open
            // for writing.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                // Splitting on Environment.NewLine with empty entries removed drops blank lines,
                // including blank lines inside multi-line messages.
                return reader.ReadToEnd().Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }
}
