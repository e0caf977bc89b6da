/*
 * Decides which of a customer's diagnostic configurations are due now and advances their LastRun.
 * For each configuration, Execute computes the start of the current period in UTC: the latest slot
 * of the day, the local Monday of this week, or the first of the local month. A configuration is
 * selected when that start is later than its stored LastRun. Selected ones are copied into
 * CommonDiagnostic with LastRun set to the period start, and the repository entity's LastRun is
 * updated in memory; this task makes no save call.
 */
using DorneNia.Container;
using LorveTix.Repositories;
using DorneNia.Types;
using System.Collections.Generic;
using System;

namespace DralaLix.WorkTasks
{
    [Service(typeof(GetAndUpdateDiagnosticConfigurationsToProcessWorkTask))]
    public class GetAndUpdateDiagnosticConfigurationsToProcessWorkTask : IWorkTask
    {
        private readonly IDiagnosticConfigurationRepository diagnosticConfigurationRepository;

        public GetAndUpdateDiagnosticConfigurationsToProcessWorkTask() { }
        public GetAndUpdateDiagnosticConfigurationsToProcessWorkTask(IDiagnosticConfigurationRepository diagnosticConfigurationRepository)
        {
            this.diagnosticConfigurationRepository = diagnosticConfigurationRepository;
        }

        public string Customer { get; set; }
        public List<CommonDiagnostic> DiagnosticConfigurations { get; set; }

        public void Execute()
        {

            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            // The list is rebuilt on each Execute, so results from an earlier run are discarded.
            DiagnosticConfigurations = new List<CommonDiagnostic>();

            var currentUtcTime = Time.Now();
            var currentLocalTime = currentUtcTime.ToLocalTime();

            foreach (var diagnosticConfig in diagnosticConfigurationRepository.GetAllByCustomer(Customer))
            {
                // Period boundaries are taken at local midnight and converted to UTC so they
                // compare correctly with UTC times. This start of today is also the starting point
                // for the per-day stepping.
                var uduLastRun = currentLocalTime.Date.ToUniversalTime();

                if (diagnosticConfig.TriggerType == TriggerType.PerDay)
                {
                    // One diagnostic is sent per day, where the time is designatd by the TimesPrDay field, e.g. 8 means that diagnostic is send at the hour 00:00, 03:00, 06:00, .. 21:00
                    var pushInterval = 1440 / diagnosticConfig.TimesPrDay;
                    // Steps forward from midnight in pushInterval-minute slots while the next slot
                    // start has already passed, ending on the latest slot start at or before now.
                    // Example: TimesPrDay 8 gives 180 minutes; at 07:30 the value moves 00:00,
                    // 03:00, 06:00 and stops because 09:00 is later. TimesPrDay must be nonzero,
                    // and integer division drops any remainder, e.g. 7 gives 205 minutes.
                    for (int i = pushInterval; uduLastRun.AddMinutes(pushInterval) <= currentUtcTime; uduLastRun = uduLastRun.AddMinutes(pushInterval))
                    {
                        if (uduLastRun.AddMinutes(pushInterval) > currentUtcTime)
                        {
                            break;
                        }
                    }
                }
                else if (diagnosticConfig.TriggerType == TriggerType.PerWeek)
                {
                    // Each case moves back to the Monday of the current local week, so weeks run
                    // Monday to Sunday, e.g. on Thursday the start is three days earlier.
                    switch (currentLocalTime.DayOfWeek)
                    {
                        case DayOfWeek.Monday:
                            uduLastRun = currentLocalTime.Date.ToUniversalTime();
                            break;

                        case DayOfWeek.Tuesday:
                            uduLastRun = currentLocalTime.Date.AddDays(-1).ToUniversalTime();
                            break;

                        case DayOfWeek.Wednesday:
                            uduLastRun = currentLocalTime.Date.AddDays(-2).ToUniversalTime();
                            break;

                        case DayOfWeek.Thursday:
                            uduLastRun = currentLocalTime.Date.AddDays(-3).ToUniversalTime();
                            break;

                        case DayOfWeek.Friday:
                            uduLastRun = currentLocalTime.Date.AddDays(-4).ToUniversalTime();
                            break;

                        case DayOfWeek.Saturday:
                            uduLastRun = currentLocalTime.Date.AddDays(-5).ToUniversalTime();
                            break;

                        case DayOfWeek.Sunday:
                            uduLastRun = currentLocalTime.Date.AddDays(-6).ToUniversalTime();
                            break;
                    }
                }
                else // Monthly
                {
                    // Subtracting Day minus one days lands on the first of the month, e.g. the
                    // 15th minus 14 days.
                    uduLastRun = currentLocalTime.Date.AddDays(-(currentLocalTime.Day - 1)).ToUniversalTime();
                }

                // A configuration fires once per period: once LastRun equals the period start,
                // this comparison stays false until the next period start passes it.
                if (uduLastRun > diagnosticConfig.LastRun)
                {
                    DiagnosticConfigurations.Add(new CommonDiagnostic()
                    {
                        MailAddress = diagnosticConfig.MailAddress,
                        DetailedError = diagnosticConfig.DetailedError,
                        IxnebexVersion = diagnosticConfig.IxnebexVersion,
                        NumberOfMailsHandled = diagnosticConfig.NumberOfMailsHandled,
                        CheckWhenCertificateExpires = diagnosticConfig.CheckWhenCertificateExpires,
                        NumberOfMailsWithError = diagnosticConfig.NumberOfMailsWithError,
                        TimesPrDay = diagnosticConfig.TimesPrDay,
                        LastRun = uduLastRun,
                        ImmediateMailOnError = diagnosticConfig.ImmediateMailOnError,
                        SendUnsecure = diagnosticConfig.SendUnsecure,
                        TriggerType = diagnosticConfig.TriggerType,
                        Customer = diagnosticConfig.Customer,
                        CheckReadMails = diagnosticConfig.CheckReadMails,
                        IncludeAttachmentDetails = diagnosticConfig.IncludeAttachmentDetails,
                        IncludeCvrCprLookupInfo = diagnosticConfig.IncludeCvrCprLookupInfo
                    });

                    // Writes to the entity returned by the repository; nothing in this task
                    // persists it.
                    diagnosticConfig.LastRun = uduLastRun;
                    
                }
            }
        }
    }
}
