/*
 * Replaces the stored customer configurations with the Customers list and deletes all per-customer
 * data of customers missing from it. ValidateCustomers runs first and checks required fields,
 * uniqueness and the mandatory "default" alias. It also checks each network interface address
 * against the machine's local IPv4 addresses. Validation rewrites a blank
 * NetworkInterfaceIpAddress to null on the Customer objects, so the inserted rows carry that
 * value. UpdateLatest runs after the inserts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorneNia.Container;
using DorneNia.Extensions;
using DorneNia.Types;
using LorveTix.Entities;
using LorveTix.Repositories;
using LordeZa;

namespace DralaLix.WorkTasks
{
    [Service(typeof(SaveAllCustomersWorkTask))]
    public class SaveAllCustomersWorkTask : IWorkTask
    {
        private readonly ICustomerConfigurationRepository customerConfigurationRepository;
        private readonly IMailBoxRepository mailBoxRepository;
        private readonly IDiagnosticConfigurationRepository diagnosticConfigurationRepository;
        private readonly IMessageTypeDescriptionRepository messageTypeDescriptionRepository;
        private readonly IRedistributionActionRepository redistributionActionRepository;
        private readonly ISystemParameterRepository systemParameterRepository;
        private readonly IDatabaseUpdateRepository databaseUpdateRepository;
        private readonly IMailAddressAndInboundAliasesRepository mailAddressAndInboundAliasesRepository;
        private readonly IAddressLookupService addressLookupService;
        private readonly INgDpDomainReplacementRepository ngDpDomainReplacementRepository;
        private readonly INgDpOrganisationRepository ngDpOrganisationRepository;
        private readonly IMitdkOrganisationRepository midMitdkOrganisationRepository;

        public SaveAllCustomersWorkTask()
        { }

        public SaveAllCustomersWorkTask(ICustomerConfigurationRepository customerConfigurationRepository, IMailBoxRepository mailBoxRepository, IDiagnosticConfigurationRepository diagnosticConfigurationRepository, IMessageTypeDescriptionRepository messageTypeDescriptionRepository, IRedistributionActionRepository redistributionActionRepository, ISystemParameterRepository systemParameterRepository, IDatabaseUpdateRepository databaseUpdateRepository, IMailAddressAndInboundAliasesRepository mailAddressAndInboundAliasesRepository, IAddressLookupService addressLookupService, INgDpDomainReplacementRepository ngDpDomainReplacementRepository, INgDpOrganisationRepository ngDpOrganisationRepository, IMitdkOrganisationRepository midMitdkOrganisationRepository)
        {
            this.customerConfigurationRepository = customerConfigurationRepository;
            this.mailBoxRepository = mailBoxRepository;
            this.diagnosticConfigurationRepository = diagnosticConfigurationRepository;
            this.messageTypeDescriptionRepository = messageTypeDescriptionRepository;
            this.redistributionActionRepository = redistributionActionRepository;
            this.systemParameterRepository = systemParameterRepository;
            this.databaseUpdateRepository = databaseUpdateRepository;
            this.mailAddressAndInboundAliasesRepository = mailAddressAndInboundAliasesRepository;
            this.addressLookupService = addressLookupService;
            this.ngDpDomainReplacementRepository = ngDpDomainReplacementRepository;
            this.ngDpOrganisationRepository = ngDpOrganisationRepository;
            this.midMitdkOrganisationRepository = midMitdkOrganisationRepository;
        }

        /// <summary>
        /// The caller sets this before Execute, and validation may modify its objects.
        /// </summary>
        public List<Customer> Customers { get; set; }

        /// <summary>
        /// Replaces the stored customer list with Customers. A stored customer that is missing from
        /// the list is removed together with its configuration.
        /// </summary>
        public void Execute()
        {
            // Validation runs before anything is deleted, so a rejected list leaves the stored
            // customers untouched. "default" is always in a valid list and so is never removed.
            ValidateCustomers();

            var storedCustomers = customerConfigurationRepository.GetAll().ToList();
            // This test compares aliases with case-sensitive equality, while validation checks
            // uniqueness ignoring case. A stored "Sales" facing an incoming "sales" counts as
            // removed, so the data under "Sales" is deleted although a "sales" configuration is
            // inserted.
            foreach (var removedCustomer in storedCustomers.Where(s => !Customers.Exists(c => c.Alias == s.Alias)).Select(s => s.Alias))
            {
                // Every per-customer store is cleared for the alias before the configuration rows
                // are deleted below.
                mailBoxRepository.DeleteByCustomer(removedCustomer);
                diagnosticConfigurationRepository.DeleteByCustomer(removedCustomer);
                messageTypeDescriptionRepository.DeleteByCustomer(removedCustomer);
                redistributionActionRepository.DeleteByCustomer(removedCustomer);
                systemParameterRepository.DeleteByCustomer(removedCustomer);
                mailAddressAndInboundAliasesRepository.DeleteByCustomer(removedCustomer);
                ngDpDomainReplacementRepository.DeleteByCustomer(removedCustomer);
                ngDpOrganisationRepository.DeleteByCustomer(removedCustomer);
                midMitdkOrganisationRepository.DeleteByCustomer(removedCustomer);
            }

            // The stored list is deleted and then rebuilt from Customers.
            storedCustomers.ForEach(customerConfigurationRepository.Delete);
            // Each Customer becomes a new CustomerConfiguration with the listed fields copied,
            // inserted in list order.
            foreach (var c in Customers)
            {
                customerConfigurationRepository.Insert(new CustomerConfiguration
                {
                    Alias = c.Alias,
                    Id = c.Id,
                    Name = c.Name,
                    AgreementNumber = c.AgreementNumber,
                    NetworkInterfaceIpAddress = c.NetworkInterfaceIpAddress,
                    ContactName = c.ContactName,
                    ContactEmail = c.ContactEmail,
                    LogSubFolder = c.LogSubFolder,
                    UpdateNotification = c.UpdateNotification
                });
            }

            databaseUpdateRepository.UpdateLatest(Time.Now());
        }

        /// <summary>
        /// The checks run in an order the later ones rely on. Id, Alias and Name are proven
        /// non-blank before they are trimmed or lower-cased. The "default" check ensures a
        /// non-empty list, so Max never meets an empty sequence. The first failing check throws.
        /// </summary>
        private void ValidateCustomers()
        {
            if (Customers.Any(c => string.IsNullOrWhiteSpace(c.Id))) { throw new Exception("Customer Id must be present"); }
            if (Customers.Any(c => !Customer.ValidateLogSubFolder(c.LogSubFolder))) { throw new Exception("LogSubFolder contains invalid characters"); }
            if (Customers.Any(c => string.IsNullOrWhiteSpace(c.Alias) || string.IsNullOrWhiteSpace(c.Name))) { throw new Exception("Alias and Name may not be null or empty string"); }
            if (Customers.All(c => c.Alias != "default")) { throw new Exception("The customer with Alias='default' must exist"); }
            // Aliases are lower-cased but not trimmed, while Ids and Names are also trimmed. So
            // the Ids "A1" and " a1 " collide, but the aliases "x" and " x" do not.
            if (Customers.GroupBy(c => c.Alias.ToLower()).Select(l => l.Count()).Max() > 1) { throw new Exception("Customer Alias must be unique"); }
            if (Customers.GroupBy(c => c.Id.Trim().ToLower()).Select(l => l.Count()).Max() > 1) { throw new Exception("Customer Id must be unique across all customers"); }
            if (Customers.GroupBy(c => c.Name.Trim().ToLower()).Select(l => l.Count()).Max() > 1) { throw new Exception("Customer Name must be unique"); }

            // The local addresses are fetched once and reused for every customer.
            List<IpAddressInfo> localIpAddresses = addressLookupService.GetAddresses(null, 500);
            foreach (var customer in Customers)
            {
                ValidateNetworkInterfaceIpAddress(customer, localIpAddresses);
            }
        }

        private void ValidateNetworkInterfaceIpAddress(Customer customer, List<IpAddressInfo> ipAddressInfos)
        {
            if (string.IsNullOrWhiteSpace(customer.NetworkInterfaceIpAddress))
            {
                customer.NetworkInterfaceIpAddress = null;
                return;
            }
            var ipV4Regex = new Regex("^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            if (!ipV4Regex.IsMatch(customer.NetworkInterfaceIpAddress))
            {
                throw new Exception("NetworkInterfaceIpAddress '" + customer.NetworkInterfaceIpAddress + "' must be either empty or an IpV4 address");
            }
            // Matching is by exact text, so the value must be written as LocalIpAddress reports
            // it. The error message lists every known address.
            if (!ipAddressInfos.Exists(a=>a.LocalIpAddress== customer.NetworkInterfaceIpAddress))
            {
                throw new Exception("NetworkInterfaceIpAddress '" + customer.NetworkInterfaceIpAddress + "' invalid for customer " + customer.Alias + ". It is not a know local IpV4 address (" + ipAddressInfos.Select(i=>i.LocalIpAddress).JoinToString(", ")+")");
            }
        }
    }
}
