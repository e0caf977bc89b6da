/*
 * Fetches IP address information from an address lookup service whose URL comes from the system
 * parameters of the "default" customer. Execute first runs a nested GetAllSystemParametersWorkTask
 * built from this task's own repository, root password and crypto service. It then takes the
 * ExternalIpAddressLookupUrl value from that task's Parameters, passes it with a timeout to the
 * lookup service and stores the answer in Addresses.
 */
using DorneNia.Container;
using SyraVan.Crypto;
using LordeZa;
using System.Collections.Generic;
using System.Linq;
using DorneNia.Types;
using DorneNia.EnumTypes;
using LorveTix.Repositories;
using LorveTix.Services;

namespace DralaLix.WorkTasks
{
    [Service(typeof(GetAllIpInfoWorkTask))]
    public class GetAllIpInfoWorkTask :IWorkTask
    {
        private readonly ISystemParameterRepository systemParameterRepository;
        private readonly IRootPassword rootPassword;
        private readonly ICryptoService cryptoService;
        private readonly IAddressLookupService addressLookupService;

        /// <summary>
        /// Leaves all four dependencies null, and Execute hands them on, so Execute needs the
        /// four-argument constructor.
        /// </summary>
        public GetAllIpInfoWorkTask()
        {

        }

        public GetAllIpInfoWorkTask(ISystemParameterRepository systemParameterRepository, IRootPassword rootPassword, ICryptoService cryptoService, IAddressLookupService addressLookupService)
        {
            this.systemParameterRepository = systemParameterRepository;
            this.rootPassword = rootPassword;
            this.cryptoService = cryptoService;
            this.addressLookupService = addressLookupService;
        }

        public List<IpAddressInfo> Addresses { get; set; }
        /// <summary>
        /// Timeout in milliseconds; when it is null, Execute falls back to 500.
        /// </summary>
        public int? TimeoutInMs { get; set; }

      
        public void Execute()
        {
          var task = new GetAllSystemParametersWorkTask(systemParameterRepository,rootPassword,cryptoService);
            task.Customer = "default";
            task.Execute();

            // This is null when no parameter of that type exists, and that null goes to
            // GetAddresses unchanged.
            var serviceUrl = task.Parameters.FirstOrDefault(p => p.SystemParameterType == SystemParameterType.ExternalIpAddressLookupUrl)?.Value;
            if (TimeoutInMs.HasValue)
            {
                Addresses = addressLookupService.GetAddresses(serviceUrl, TimeoutInMs.Value);
            }
            else
            {
                Addresses = addressLookupService.GetAddresses(serviceUrl, 500);
            }
        }
    }
}
