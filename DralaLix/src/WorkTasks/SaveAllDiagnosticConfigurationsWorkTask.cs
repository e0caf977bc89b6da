/*
 * Saves a list of diagnostic configurations for a customer, keyed by mail address. For each item,
 * Execute inserts a full new record when no stored configuration has that address. Otherwise it
 * loads the single matching record and copies only IsActive onto it. After the loop it stamps the
 * latest database update time.
 */
using System.Collections.Generic;
using DorneNia.Container;
using DorneNia.Extensions;
using DorneNia.Types;
using LorveTix.Repositories;
using LorveTix.Entities;
using DorneNia.EnumTypes;
using LorveTix.Services;
using SyraVan.Crypto;

namespace DralaLix.WorkTasks
{
    [Service(typeof(SaveAllDiagnosticConfigurationsWorkTask))]
    public class SaveAllDiagnosticConfigurationsWorkTask : IWorkTask
    {
        private readonly IDiagnosticConfigurationRepository diagnosticConfigurationRepository;
        private readonly IDatabaseUpdateRepository databaseUpdateRepository;
        public SaveAllDiagnosticConfigurationsWorkTask()
        {
        }

        public SaveAllDiagnosticConfigurationsWorkTask(IDiagnosticConfigurationRepository diagnosticConfigurationRepository, IDatabaseUpdateRepository databaseUpdateRepository)
        {
            this.diagnosticConfigurationRepository = diagnosticConfigurationRepository;
            this.databaseUpdateRepository = databaseUpdateRepository;
        }
        public string Customer { get; set; }

        public List<CommonDiagnostic> DiagnosticConfigurations {get;set;}
        /// <summary>
        /// A blank Customer becomes "default". Customer is written only on inserted records, and
        /// the address lookups match on MailAddress alone.
        /// </summary>
        public void Execute()
        {
            if(string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            foreach(var dc in DiagnosticConfigurations)
            {
                // An address with no stored configuration gets a new record. An address with one
                // or more matches goes to the update branch.
                if(diagnosticConfigurationRepository.FindAll(c => c.MailAddress == dc.MailAddress).Count == 0)
                {
                    // A new address is stored with all its settings (GetAndUpdateDiagnosticConfigurationsToProcessWorkTask
                    // divides by TimesPrDay); an existing one only has IsActive switched below.
                    diagnosticConfigurationRepository.Insert(new DiagnosticConfiguration {Customer = Customer, IsActive = dc.IsActive, MailAddress = dc.MailAddress,
                        NumberOfMailsHandled = dc.NumberOfMailsHandled, NumberOfMailsWithError = dc.NumberOfMailsWithError, DetailedError = dc.DetailedError,
                        IxnebexVersion = dc.IxnebexVersion, TimesPrDay = dc.TimesPrDay, LastRun = dc.LastRun, SendUnsecure = dc.SendUnsecure,
                        ImmediateMailOnError = dc.ImmediateMailOnError, TriggerType = dc.TriggerType, CheckWhenCertificateExpires = dc.CheckWhenCertificateExpires,
                        CheckReadMails = dc.CheckReadMails, IncludeAttachmentDetails = dc.IncludeAttachmentDetails, IncludeCvrCprLookupInfo = dc.IncludeCvrCprLookupInfo });
                }
                else
                {
                    // On this path the counters, TimesPrDay, LastRun and the other stored settings
                    // keep their values, so any submitted values for them are ignored for known
                    // addresses.
                    var configuration = diagnosticConfigurationRepository.FindSingle(c => c.MailAddress == dc.MailAddress);
                    configuration.IsActive = dc.IsActive;
                    diagnosticConfigurationRepository.Update(configuration);
                }
            }

            // Stamped once after all items are processed, not once per item.
            databaseUpdateRepository.UpdateLatest(Time.Now());
        }
    }
}
