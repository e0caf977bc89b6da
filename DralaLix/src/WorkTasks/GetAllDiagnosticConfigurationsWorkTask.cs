/*
 * Loads one customer's diagnostic settings and exposes them as CommonDiagnostic objects sorted by
 * mail address. Callers set Customer, call Execute, then read DiagnosticConfigurations. The
 * repository comes only from the second constructor, and Execute needs it.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.Types;
using LorveTix.Repositories;

namespace DralaLix.WorkTasks
{
    [Service(typeof (GetAllDiagnosticConfigurationsWorkTask))]
    public class GetAllDiagnosticConfigurationsWorkTask : IWorkTask
    {
        /// <summary>
        /// Source of the diagnostic rows; it is assigned only in the constructor and never
        /// replaced.
        /// </summary>
        private readonly IDiagnosticConfigurationRepository diagnosticConfigurationRepository;

        /// <summary>
        /// Leaves the repository unset, so Execute cannot run on an instance built this way.
        /// </summary>
        public GetAllDiagnosticConfigurationsWorkTask()
        {
        }

        public GetAllDiagnosticConfigurationsWorkTask(IDiagnosticConfigurationRepository diagnosticConfigurationRepository)
        {
            this.diagnosticConfigurationRepository = diagnosticConfigurationRepository;
        }

        public string Customer { get; set; }
        /// <summary>
        /// Stays null until Execute runs. Each run assigns a new list rather than adding to the old
        /// one, and the list is empty when the customer has no rows.
        /// </summary>
        public List<CommonDiagnostic> DiagnosticConfigurations { get; private set; }

        /// <summary>
        /// A blank customer falls back to "default", the same fallback the other read tasks use.
        /// </summary>
        public void Execute()
        {
            // A whitespace-only value such as "  " also counts as blank. The fallback is written
            // back to Customer, so callers read "default" after Execute.
            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }


            // ToList runs the query first, so the projection and ordering by mail address run in
            // memory.
            DiagnosticConfigurations =
                diagnosticConfigurationRepository.GetAllByCustomer(Customer)
                    .ToList()
                    .Select(m => new CommonDiagnostic
                                 {
                                     MailAddress = m.MailAddress,
                                     DetailedError = m.DetailedError,
                                     IxnebexVersion = m.IxnebexVersion,
                                     NumberOfMailsHandled = m.NumberOfMailsHandled,
                                     CheckWhenCertificateExpires = m.CheckWhenCertificateExpires,
                                     NumberOfMailsWithError = m.NumberOfMailsWithError,
                                     TimesPrDay = m.TimesPrDay,
                                     LastRun = m.LastRun,
                                     ImmediateMailOnError = m.ImmediateMailOnError,
                                     SendUnsecure = m.SendUnsecure,
                                     TriggerType = m.TriggerType,
                                     Customer = m.Customer,
                                     CheckReadMails = m.CheckReadMails,
                                     IncludeAttachmentDetails = m.IncludeAttachmentDetails,
                                     IncludeCvrCprLookupInfo = m.IncludeCvrCprLookupInfo,
                                     IsActive = m.IsActive
                                 })
                    .OrderBy(m => m.MailAddress)
                    .ToList();
        }
    }
}
