/*
 * Imports one customer's full configuration into the database as a new customer. Execute reads the
 * existing customer list, appends the imported customer and saves the whole list. It then hands
 * each configuration set in CustomerData (system parameters, mailboxes, diagnostics, forward
 * rules, messages, aliases, domain replacements, redistribution actions, organisations, whitelist
 * items) to its own save work task under the new alias, committing through the shared data context
 * between most steps. The injected repositories are only passed on to these sub-tasks. On a
 * failure after the customer list is saved, the catch re-saves the list as it was read before the
 * import, then rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.Logging;
using DorneNia.Types;
using SyraVan.Certificates;
using SyraVan.Crypto;
using LorveTix.Repositories;
using LorveTix.Services;
using LordeZa;

namespace DralaLix.WorkTasks
{
    [Service(typeof(ImportCustomersWorkTask), new Type[] { })]
    public class ImportCustomersWorkTask : IWorkTask
    {
        // Injected dependencies. Execute passes them on to the sub-tasks and crypto services it
        // builds, and commits through ixnebexContext.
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
        private readonly IDatabaseUpdateRepository databaseUpdateRepository;
        private readonly LorveTix.DataContext.IIxnebexContext ixnebexContext;
        private readonly ICertificateService certificateService;
        private readonly IMailGuardWhitelistItemRepository mailGuardWhitelistItemRepository;

        // Leaves every field null; only an instance built by the constructor below has the
        // repositories that Execute hands to its sub-tasks.
        public ImportCustomersWorkTask() { }

        public ImportCustomersWorkTask(ICustomerConfigurationRepository customerConfigurationRepository,
            ISystemParameterRepository systemParameterRepository,
            IMessageTypeDescriptionRepository messageTypeDescriptionRepository,
            IMailBoxRepository mailboxRepository,
            IDiagnosticConfigurationRepository diagnosticConfigurationRepository,
            IRedistributionActionRepository redistributionActionRepository,
            IMailAddressAndInboundAliasesRepository mailAddressAndInboundAliasesRepository,
            IForwardRuleRepository forwardRuleRepository,
            INgDpDomainReplacementRepository ngDpDomainReplacementRepository,
            INgDpOrganisationRepository ngDpOrganisationRepository,
            IMitdkOrganisationRepository mitdkOrganisationRepository,
            IDatabaseUpdateRepository databaseUpdateRepository,
            LorveTix.DataContext.IIxnebexContext ixnebexContext, 
            ICertificateService certificateService,
            IMailGuardWhitelistItemRepository mailGuardWhitelistItemRepository)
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
            this.databaseUpdateRepository = databaseUpdateRepository;
            this.ixnebexContext = ixnebexContext;
            this.certificateService = certificateService;
            this.mailGuardWhitelistItemRepository = mailGuardWhitelistItemRepository;
        }

        // Must be set before Execute. If CustomerData or CustomerInfo.Alias is null, the first
        // check throws inside the try and surfaces as "Failed to save Customer".
        public CustomerData CustomerData { get; set; }

        public void Execute()
        {
            // One lookup service is shared by the save and by the cleanup save in the catch.
            var lookupService = new AddressLookupService();
            // Stays null until the customer list has been saved and committed. The catch rolls
            // back only once it is set, so a failure in the alias checks or in the first save
            // triggers no cleanup.
            List<Customer> customers = null;

            try
            {
                // An imported "default" alias would collide with the required default customer, so
                // it is replaced by a fresh GUID in "D" form (hex digits grouped 8-4-4-4-12 with
                // hyphens), and every later step uses that alias. The comparison is
                // case-sensitive, so "Default" is kept as given.
                if (CustomerData.CustomerInfo.Alias.Equals("default"))
                {
                    var guid = Guid.NewGuid().ToString("D");
                    CustomerData.CustomerInfo.Alias = guid;
                }

                // Both services are built per run and shared by every later step that reads or
                // writes secure values.
                var cryptoService = new SyraVan.Crypto.CryptoService(certificateService);
                var rootPasswordService = new RootPassword(cryptoService, systemParameterRepository);

                var work = new GetAllCustomersWorkTask(customerConfigurationRepository, systemParameterRepository);
                work.Execute();
                // ToList makes a separate list, so adding the new customer below leaves
                // work.Customers as the pre-import list that the catch restores.
                var currentCustomers = work.Customers.ToList();

                // Precondition: the default customer must exist, so the import only runs against
                // an initialized database.
                if (!currentCustomers.Exists(c => c.Alias == "default"))
                {
                    throw new Exception($"Default customer must already exist in the database before starting to import customers!");
                }
                // Aliases must be unique; importing the same alias twice stops here, before
                // anything is written.
                if (currentCustomers.Exists(c => c.Alias == CustomerData.CustomerInfo.Alias))
                {
                    throw new Exception($"Customer with alias {CustomerData.CustomerInfo.Alias} already exist");
                }

                // The whole list (old customers plus the new one) is saved, not just the new
                // entry.
                currentCustomers.Add(CustomerData.CustomerInfo);

                var save3 = new SaveAllCustomersWorkTask(customerConfigurationRepository,
                    mailboxRepository,
                    diagnosticConfigurationRepository,
                    messageTypeDescriptionRepository,
                    redistributionActionRepository,
                    systemParameterRepository,
                    databaseUpdateRepository,
                    mailAddressAndInboundAliasesRepository,
                    lookupService,
                    ngDpDomainReplacementRepository,
                    ngDpOrganisationRepository,
                    mitdkOrganisationRepository)
                {
                    Customers = currentCustomers
                };
                save3.Execute();
                
                // Commits the new customer before its parameters and other data are saved under
                // its alias.
                ixnebexContext.SaveChanges();

                // From here on, a failure triggers the cleanup in the catch.
                customers = work.Customers;

                // Reads the parameters the new alias already has, with secure strings decrypted.
                // The imported values are merged into this list, and save4 writes it back with the
                // same crypto and root-password services.
                var workSys2 = new GetAllSystemParametersWorkTask(systemParameterRepository, rootPasswordService, cryptoService)
                {
                    Customer = CustomerData.CustomerInfo.Alias,
                    DecryptSecureStrings = true
                };
                workSys2.Execute();
                ixnebexContext.SaveChanges();
                var currentSystemParameters = workSys2.Parameters;

                // Only customer-specific parameters are merged; those with IsGeneral set are
                // skipped. Matching is by SystemParameterType. For example, if the alias already
                // has type T with value "a" and the import carries T with "b", the existing entry
                // takes "b" and the import's Changed flag. An imported type with no match is added
                // as it is.
                foreach (var param in CustomerData.Parameters)
                {
                    if (!param.IsGeneral)
                    {
                        var cp = currentSystemParameters.FirstOrDefault(p => p.SystemParameterType == param.SystemParameterType);
                        if (cp == null)
                        {
                            cp = param;
                            currentSystemParameters.Add(cp);
                        }
                        else
                        {
                            cp.Value = param.Value;
                            cp.Changed = param.Changed;
                        }
                    }
                }
                
                // Writes the merged parameter list for the new alias.
                var save4 = new SaveAllSystemParametersWorkTask(systemParameterRepository,
                    databaseUpdateRepository,
                    rootPasswordService,
                    cryptoService)
                {
                    Customer = CustomerData.CustomerInfo.Alias,
                    SystemParameters = currentSystemParameters 
                };
                save4.Execute();
                ixnebexContext.SaveChanges();

                // Each remaining set is passed as given in CustomerData, with Customer set to the
                // new alias. SaveChanges after a step commits everything so far before the next
                // step runs.
                var save5 = new SaveAllMailBoxesWorkTask(mailboxRepository, cryptoService, rootPasswordService, redistributionActionRepository, databaseUpdateRepository, mailAddressAndInboundAliasesRepository, ngDpOrganisationRepository, mitdkOrganisationRepository)
                {
                    Customer = CustomerData.CustomerInfo.Alias,
                    MailBoxes = CustomerData.MailBoxes
                };
                save5.Execute();
                ixnebexContext.SaveChanges();

                var save6 = new SaveAllDiagnosticConfigurationsWorkTask(diagnosticConfigurationRepository, databaseUpdateRepository)
                {
                    Customer = CustomerData.CustomerInfo.Alias,
                    DiagnosticConfigurations = CustomerData.DiagnosticConfigurations
                };
                save6.Execute();
                ixnebexContext.SaveChanges();

                var save7 = new SaveAllForwardRulesWorkTask(databaseUpdateRepository, forwardRuleRepository, systemParameterRepository, rootPasswordService, cryptoService)
                {
                    Customer = CustomerData.CustomerInfo.Alias,
                    ForwardRules = CustomerData.ForwardRules
                };
                save7.Execute();
                ixnebexContext.SaveChanges();

                var save8 = new SaveAllMessagesWorkTask(messageTypeDescriptionRepository, databaseUpdateRepository)
                {
                    Customer = CustomerData.CustomerInfo.Alias,
                    Messages = CustomerData.Messages
                };
                save8.Execute();
                ixnebexContext.SaveChanges();


                var save10 = new SaveAllMailAddressAndInboundAliasesWorkTask(mailboxRepository, mailAddressAndInboundAliasesRepository, databaseUpdateRepository, mitdkOrganisationRepository, ngDpOrganisationRepository)
                {
                    Customer = CustomerData.CustomerInfo.Alias,
                    MailAddressAndInboundAliases = CustomerData.MailAddressAndInboundAliases
                };
                save10.Execute();
                ixnebexContext.SaveChanges();

                var save11 = new SaveAllNgDpDomainReplacementWorkTask(ngDpDomainReplacementRepository, databaseUpdateRepository, systemParameterRepository, rootPasswordService, cryptoService)
                {
                    Customer = CustomerData.CustomerInfo.Alias,
                    ReplacementItems = CustomerData.ReplacementItems
                };
                save11.Execute();
                ixnebexContext.SaveChanges();

                var save12 = new SaveAllRedistributionActionsWorkTask(redistributionActionRepository, mailboxRepository, databaseUpdateRepository)
                {
                    Customer = CustomerData.CustomerInfo.Alias,
                    RedistributionActions = CustomerData.RedistributionActions
                };
                save12.Execute();
                ixnebexContext.SaveChanges();

                var save13 = new SaveAllNgDpOrganisationsWorkTask(mailboxRepository, ngDpOrganisationRepository, databaseUpdateRepository, mailAddressAndInboundAliasesRepository)
                {
                    Customer = CustomerData.CustomerInfo.Alias,
                    Organisations = CustomerData.Organisations
                };
                save13.Execute();
                ixnebexContext.SaveChanges();

                var save14 = new SaveAllMitdkOrganisationsWorkTask(mailboxRepository, mitdkOrganisationRepository, databaseUpdateRepository, mailAddressAndInboundAliasesRepository)
                {
                    Customer = CustomerData.CustomerInfo.Alias,
                    Organisations = CustomerData.MitdkOrganisations
                };
                save14.Execute();

                var save15 = new SaveAllMailGuardWhitelistItemWorkTask(databaseUpdateRepository, mailGuardWhitelistItemRepository)
                {
                    Customer = CustomerData.CustomerInfo.Alias,
                    MailGuardWhitelistItems = CustomerData.MailGuardWhitelistItems ?? new List<MailGuardWhitelistItem>()
                };
                save15.Execute();
                ixnebexContext.SaveChanges();
            }
            catch (Exception ex)
            {
                // The cleanup has its own try, so an error there is only logged and the original
                // failure is still the one rethrown.
                try
                {
                    if(customers is not null)
                    {
                        // Saves the customer list as read before the import, which does not
                        // contain the new customer.
                        var save3 = new SaveAllCustomersWorkTask(customerConfigurationRepository,
                            mailboxRepository,
                            diagnosticConfigurationRepository,
                            messageTypeDescriptionRepository,
                            redistributionActionRepository,
                            systemParameterRepository,
                            databaseUpdateRepository,
                            mailAddressAndInboundAliasesRepository,
                            lookupService,
                            ngDpDomainReplacementRepository,
                            ngDpOrganisationRepository,
                            mitdkOrganisationRepository)
                        {
                            Customers = customers
                        };
                        save3.Execute();

                        ixnebexContext.SaveChanges();
                    }
                }
                catch (Exception inner)
                {
                    LocalSerilogLogger.Error(inner, null, "Failed to cleanup for ImportCustomersWorkTask because of an error");
                }
                
                
                // Always rethrows, keeping the original exception as the inner exception.
                throw new Exception("Failed to save Customer", ex);
            }
        }
    }
}
