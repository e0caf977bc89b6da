/*
 * Gathers one customer's configuration into a CustomerData object for export. The customer is
 * looked up by alias among all customers, and then a series of read tasks each fill one list.
 * These read tasks are built here with this task's repositories and run directly, not through
 * WorkManager, so there is no extra scope, transaction or property copying. A CryptoService and a
 * RootPassword are also built by hand for the tasks that need them. Any failure, including an
 * unknown alias, surfaces as one Exception naming the alias, with the original as its inner
 * exception.
 */
using System;
using System.Linq;
using DorneNia.Container;
using SyraVan.Certificates;
using SyraVan.Crypto;
using LorveTix.DataContext;
using LorveTix.Repositories;
using LorveTix.Services;
using DorneNia.Types;
using System.Collections.Generic;

namespace DralaLix.WorkTasks
{
    /// <summary>
    /// Holds everything exported about one customer. After a successful ExportCustomersWorkTask
    /// run, every property has been assigned from the read tasks' outputs.
    /// </summary>
    public class CustomerData
    { 
        public Customer CustomerInfo { get; set; }
        public List<CommonDiagnostic> DiagnosticConfigurations { get; set; }
        public List<ForwardRule> ForwardRules { get; set; }
        public List<Message> Messages { get; set; }
        public List<MailAddressAndInboundAliases> MailAddressAndInboundAliases { get; set; }
        public List<MailBox> MailBoxes { get; set; }
        public List<NgDpDomainReplacementItem> ReplacementItems { get; set; }
        public List<CommonRedistributionAction> RedistributionActions { get; set; }
        public List<SystemParameter> Parameters { get; set; }
        public List<NgDpOrganisation> Organisations { get; set; }
        public List<MitdkOrganisation> MitdkOrganisations { get; set; }
        public List<MailGuardWhitelistItem> MailGuardWhitelistItems { get; set; }
    }

    [Service(typeof(ExportCustomersWorkTask))]
    public class ExportCustomersWorkTask : IWorkTask
    {
        private readonly ICustomerConfigurationRepository customerConfigurationRepository;
        private readonly ISystemParameterRepository systemParameterRepository;
        private readonly IMessageTypeDescriptionRepository messageTypeDescriptionRepository;
        private readonly IMailBoxRepository mailboxRepository;
        private readonly IDiagnosticConfigurationRepository diagnosticConfigurationRepository;
        private readonly IRedistributionActionRepository redistributionActionRepository;
        private readonly IMailAddressAndInboundAliasesRepository mailAddressAndInboundAliasesRepository;
        private readonly IForwardRuleRepository forwardRuleRepository;
        private readonly INgDpDomainReplacementRepository ngDpDomainReplacementRepository;
        private readonly INgDpOrganisationRepository ngDpOrganisationRepository;
        private readonly IMitdkOrganisationRepository mitdkOrganisationRepository;
        private readonly ICertificateService certificateService;
        private readonly IMailGuardWhitelistItemRepository mailGuardWhitelistItemRepository;

        /// <summary>
        /// Leaves all repositories null, so Execute on such an instance fails; it can only carry
        /// Customer and the result.
        /// </summary>
        public ExportCustomersWorkTask()
        {
        }

        public ExportCustomersWorkTask(ICustomerConfigurationRepository customerConfigurationRepository, ISystemParameterRepository systemParameterRepository, 
            IMessageTypeDescriptionRepository messageTypeDescriptionRepository, IMailBoxRepository mailboxRepository, IDiagnosticConfigurationRepository diagnosticConfigurationRepository, 
            IRedistributionActionRepository redistributionActionRepository, IMailAddressAndInboundAliasesRepository mailAddressAndInboundAliasesRepository, 
            IForwardRuleRepository forwardRuleRepository, INgDpDomainReplacementRepository ngDpDomainReplacementRepository, INgDpOrganisationRepository ngDpOrganisationRepository, 
            IMitdkOrganisationRepository mitdkOrganisationRepository, ICertificateService certificateService, IMailGuardWhitelistItemRepository mailGuardWhitelistItemRepository)
        {
            this.customerConfigurationRepository = customerConfigurationRepository;
            this.systemParameterRepository = systemParameterRepository;
            this.messageTypeDescriptionRepository = messageTypeDescriptionRepository;
            this.mailboxRepository = mailboxRepository;
            this.diagnosticConfigurationRepository = diagnosticConfigurationRepository;
            this.redistributionActionRepository = redistributionActionRepository;
            this.mailAddressAndInboundAliasesRepository = mailAddressAndInboundAliasesRepository;
            this.forwardRuleRepository = forwardRuleRepository;
            this.ngDpDomainReplacementRepository = ngDpDomainReplacementRepository;
            this.ngDpOrganisationRepository = ngDpOrganisationRepository;
            this.mitdkOrganisationRepository = mitdkOrganisationRepository;
            this.certificateService = certificateService;
            this.mailGuardWhitelistItemRepository = mailGuardWhitelistItemRepository;
        }
        
        /// <summary>
        /// Alias of the customer to export. A blank value becomes "default", and the changed value
        /// stays on the property.
        /// </summary>
        public string Customer { get; set; }

        /// <summary>
        /// Replaced with a fresh object at the start of each Execute, so a failed run leaves it
        /// partly filled.
        /// </summary>
        public CustomerData CustomerData { get; set; }

        public void Execute()
        {
            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }
            CustomerData = new CustomerData();
            
            try
            {
                // Built here from certificateService rather than injected. The mailbox and system
                // parameter tasks share it, together with the RootPassword made from it.
                var crypto = new CryptoService(certificateService);

                var rootPassword = new RootPassword(crypto, systemParameterRepository);

                var retrieveCustomerWorktask = new GetAllCustomersWorkTask(customerConfigurationRepository, systemParameterRepository);
                // Loads every customer only to pick one. That task also reads each customer's
                // system parameters along the way.
                retrieveCustomerWorktask.Execute();

                // Takes the first alias match, using the current culture and ignoring case; for
                // example, Customer "Default" finds alias "default".
                CustomerData.CustomerInfo = retrieveCustomerWorktask.Customers.FirstOrDefault(c => c.Alias.Equals(Customer, StringComparison.CurrentCultureIgnoreCase));

                if (CustomerData.CustomerInfo == null)
                {
                    // Thrown inside the try, so the caller sees it as the inner exception of the
                    // wrapper below.
                    throw new Exception("Unable to locate customer with alias " + Customer);
                }

                // Each read task gets Customer through the initializer before Execute, so its own
                // "default" fallback never applies here.
                var getDiagnosticConfigurationsTask = new GetAllDiagnosticConfigurationsWorkTask(diagnosticConfigurationRepository) { Customer = Customer };
                getDiagnosticConfigurationsTask.Execute();
                CustomerData.DiagnosticConfigurations = getDiagnosticConfigurationsTask.DiagnosticConfigurations;

                var getForwardRulesTask = new GetAllForwardRulesWorkTask(forwardRuleRepository) { Customer = Customer };
                getForwardRulesTask.Execute();
                CustomerData.ForwardRules = getForwardRulesTask.ForwardRules;

                var getAllMessagesWorkTask = new GetAllMessagesWorkTask(messageTypeDescriptionRepository) { Customer = Customer };
                getAllMessagesWorkTask.Execute();

                // Only messages flagged Changed are kept; for example, 10 messages with 3 changed
                // export 3.
                CustomerData.Messages = getAllMessagesWorkTask.Messages.Where(m => m.Changed).ToList();

                var getMaaTask = new GetAllMailAddressAndInboundAliasesWorkTask(mailAddressAndInboundAliasesRepository) { Customer = Customer };
                getMaaTask.Execute();
                CustomerData.MailAddressAndInboundAliases = getMaaTask.MailAddressAndInboundAliases;

                var getAllMailBoxesWorkTask = new GetAllMailBoxesWorkTask(mailboxRepository, crypto, rootPassword)
                {
                    Customer = Customer
                };
                getAllMailBoxesWorkTask.Execute();
                CustomerData.MailBoxes = getAllMailBoxesWorkTask.MailBoxes;

                var getReplacementItemRules = new GetAllNgDpDomainReplacementWorkTask(ngDpDomainReplacementRepository) { Customer = Customer };
                getReplacementItemRules.Execute();
                CustomerData.ReplacementItems = getReplacementItemRules.ReplacementItems;
                
                var getAllRedisturbutionActionsWorkTask = new GetAllRedistributionActionsWorkTask(redistributionActionRepository) { Customer = Customer };
                getAllRedisturbutionActionsWorkTask.Execute();
                CustomerData.RedistributionActions = getAllRedisturbutionActionsWorkTask.RedistributionActions;

                // DecryptSecureStrings is set, so that task is asked to return its secure-string
                // values decrypted for the export.
                var getParametersWorkTask = new GetAllSystemParametersWorkTask(systemParameterRepository, rootPassword, crypto)
                {
                    Customer = Customer,
                    DecryptSecureStrings = true
                };
                getParametersWorkTask.Execute();
                // Keeps parameters that are customer-specific (IsGeneral false) and Changed. A
                // general parameter is dropped even when it has changed.
                CustomerData.Parameters = getParametersWorkTask.Parameters.Where(p => !p.IsGeneral && p.Changed).ToList();

                var getAllNgDpOrganisationsWorkTask = new GetAllNgDpOrganisationsWorkTask(ngDpOrganisationRepository) { Customer = Customer };
                getAllNgDpOrganisationsWorkTask.Execute();
                CustomerData.Organisations = getAllNgDpOrganisationsWorkTask.Organisations;
                
                // This task's Organisations property goes to MitdkOrganisations, while
                // CustomerData.Organisations holds the NgDp list.
                var getAllMitdkOrganisationsWorkTask = new GetAllMitdkOrganisationsWorkTask(mitdkOrganisationRepository) { Customer = Customer };
                getAllMitdkOrganisationsWorkTask.Execute();
                CustomerData.MitdkOrganisations = getAllMitdkOrganisationsWorkTask.Organisations;

                var getAllMailGuardWhitelistItemWorkTask = new GetAllMailGuardWhitelistItemWorkTask(mailGuardWhitelistItemRepository) { Customer = Customer };
                getAllMailGuardWhitelistItemWorkTask.Execute();
                CustomerData.MailGuardWhitelistItems = getAllMailGuardWhitelistItemWorkTask.MailGuardWhitelistItems;

            }
            catch (Exception ex)
            {
                // Wraps every failure, including the missing-alias case, with the alias in the
                // message and the cause as InnerException. Under WorkManager it is then logged and
                // the transaction rolled back.
                throw new Exception("Failed to retrieve customer with alias " + Customer, ex);
            }
        }
    }
}
