/*
 * Lists all customers as DorneNia Customer objects sorted by name. It then walks each customer's
 * system parameters to fill a missing network interface address and to build
 * CustomerDisabledBySystemParameter, which maps every alias to true or false. Both outputs are
 * rebuilt on each Execute.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Types;
using LorveTix.Entities;
using LorveTix.Repositories;

namespace DralaLix.WorkTasks
{
    [Service(typeof (GetAllCustomersWorkTask))]
    public class GetAllCustomersWorkTask : IWorkTask
    {
        private readonly ICustomerConfigurationRepository customerConfigurationRepository;
        private readonly ISystemParameterRepository systemParameterRepository;

        public GetAllCustomersWorkTask()
        {
        }

        public GetAllCustomersWorkTask(ICustomerConfigurationRepository customerConfigurationRepository, ISystemParameterRepository systemParameterRepository)
        {
            this.customerConfigurationRepository = customerConfigurationRepository;
            this.systemParameterRepository = systemParameterRepository;
        }

        public List<DorneNia.Types.Customer> Customers { get; set; }
        public Dictionary<string, bool> CustomerDisabledBySystemParameter { get; set; }

        public void Execute()
        {
            CustomerDisabledBySystemParameter = new Dictionary<string, bool>();
            // ToList enumerates the repository result before the projection and sort, so both run
            // in memory on the materialized entities.
            Customers =
                customerConfigurationRepository.GetAll()
                    .ToList()
                    .Select(m => new DorneNia.Types.Customer()
                    {
                        Name = m.Name,
                        Alias = m.Alias,
                        Id = m.Id,
                        AgreementNumber = m.AgreementNumber,
                        NetworkInterfaceIpAddress = m.NetworkInterfaceIpAddress,
                        ContactEmail = m.ContactEmail,
                        ContactName = m.ContactName,
                        LogSubFolder = m.LogSubFolder,
                        UpdateNotification = m.UpdateNotification
                    })
                    .OrderBy(m => m.Name)
                    .ToList();

            //Check if NIC override is defined
            foreach (var customer in Customers)
            {
                // A null parameter list skips both the NIC override and the disable check, so the
                // customer is recorded as enabled.
                var parameters = systemParameterRepository.GetAllByCustomer(customer.Alias);

                // A stored address wins. The NetworkInterfaceIpAddress parameter is used only when
                // the customer's own value is blank and the parameter's value is not.
                if (string.IsNullOrWhiteSpace(customer.NetworkInterfaceIpAddress))
                {
                    var nicOverride = parameters != null
                        ? parameters.FirstOrDefault(s => s.ParameterType == SystemParameterType.NetworkInterfaceIpAddress) 
                        : null;

                    if (nicOverride != null && !string.IsNullOrWhiteSpace(nicOverride.Value))
                    {
                        customer.NetworkInterfaceIpAddress = nicOverride.Value;
                    }
                }

                var disabledBySystemParameter = parameters != null
                    ? parameters.FirstOrDefault(s => s.ParameterType == SystemParameterType.DisableCustomer)?.Value
                    : null;

                if (!string.IsNullOrWhiteSpace(disabledBySystemParameter))
                {
                    // bool.TryParse accepts only true or false, ignoring case and surrounding
                    // spaces. For example, "TRUE" maps to true, while "1" or "yes" fails and falls
                    // through to false. Dictionary.Add throws if two customers share an alias.
                    if (bool.TryParse(disabledBySystemParameter, out var parsedDisableSetting))
                    {
                        CustomerDisabledBySystemParameter.Add(customer.Alias, parsedDisableSetting);
                        continue;
                    }
                }

                CustomerDisabledBySystemParameter.Add(customer.Alias, false);
            }
        }
    }
}
