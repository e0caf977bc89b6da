/*
 * Declares a query returning log entries between two times for a list of customers, capped at a
 * maximum count.
 */
using DorneNia.Types;
using System;
using System.Collections.Generic;

namespace DorneNia.Filehandling
{
    public interface IServiceLogFileParser
    {
        List<LogEntry> GetLogEntries(DateTime from, DateTime to, List<Customer> customers, int maxEntries);
    }
}
