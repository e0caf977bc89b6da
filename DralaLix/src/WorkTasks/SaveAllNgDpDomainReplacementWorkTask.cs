using System;
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Extensions;
using DorneNia.Validation;
using SyraVan.Crypto;
using LorveTix.Entities;
using LorveTix.Repositories;
using DorneNia.Types;
using LorveTix.Services;

namespace DralaLix.WorkTasks
{
    [Service(typeof(SaveAllNgDpDomainReplacementWorkTask))]
    public class SaveAllNgDpDomainReplacementWorkTask : IWorkTask
    {
        public SaveAllNgDpDomainReplacementWorkTask()
        {
        }

        public SaveAllNgDpDomainReplacementWorkTask(
            INgDpDomainReplacementRepository ngDpDomainReplacementRepository,
            IDatabaseUpdateRepository databaseUpdateRepository,
            ISystemParameterRepository systemParameterRepository,
            IRootPassword rootPassword,
            ICryptoService cryptoService)
        {
            this.ngDpDomainReplacementRepository = ngDpDomainReplacementRepository;
            this.databaseUpdateRepository = databaseUpdateRepository;
            this.systemParameterRepository = systemParameterRepository;
            this.rootPassword = rootPassword;
            this.cryptoService = cryptoService;
        }

        public string Customer { get; set; }

        public List<NgDpDomainReplacementItem> ReplacementItems { get; set; }

        /// <summary>
        /// Replaces every domain-rewrite rule of one customer with ReplacementItems. Validation runs
        /// before the delete, so a rejected list leaves the stored rules untouched.
        /// </summary>
        public void Execute()
        {
            // Defaulting happens before validation, so the system parameters are also read under
            // "default" when no customer is given.
            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            ValidateItems();

            ngDpDomainReplacementRepository.DeleteByCustomer(Customer);

            foreach (var item in ReplacementItems)
            {
                ngDpDomainReplacementRepository.Insert(new NgDpDomainReplacement { Customer = Customer, FromDomain = item.FromDomain, ToDomain = item.ToDomain });
            }

            databaseUpdateRepository.UpdateLatest(Time.Now());
        }
        
        private void ValidateItems()
        {
            // Builds the parameter work task directly with this task's own dependencies and runs
            // it synchronously, so its Parameters are filled before the lookup below.
            var systemParameterWorkTask = new GetAllSystemParametersWorkTask(this.systemParameterRepository, this.rootPassword, this.cryptoService) { Customer = Customer };
            systemParameterWorkTask.Execute();

            // First throws if no DigitalPostLinkDomain parameter comes back, which aborts the save
            // before anything is deleted.
            var customerDomain = systemParameterWorkTask.Parameters.First(p => p.SystemParameterType == SystemParameterType.DigitalPostLinkDomain).Value;
            // For a link domain "example.dk", ngDpDomain is "NgDP.example.dk", and the checks
            // below compare it lowercased.
            var ngDpDomain = "NgDP." + customerDomain;

            foreach (var item in ReplacementItems)
            {
                // Each domain is checked by validating "test@" plus the domain as a mail address.
                if (!EmailValidation.IsValid("test@" + item.FromDomain))
                {
                    throw new Exception("Invalid email FromDomain: " + item.FromDomain);
                }
                
                if (!EmailValidation.IsValid("test@" + item.ToDomain))
                {
                    throw new Exception("Invalid email ToDomain: " + item.ToDomain);
                }

                if (!item.FromDomain.ToLower().EndsWith(customerDomain.ToLower()))
                {
                    throw new Exception("Invalid email FromDomain " + item.FromDomain + ", must end with " + customerDomain.ToLower());
                }

                if (!item.ToDomain.ToLower().EndsWith(ngDpDomain.ToLower()))
                {
                    throw new Exception("Invalid email ToDomain " + item.ToDomain + ", must end with " + ngDpDomain.ToLower());
                }
            }

            // Only the first duplicate group found is reported, and "A.dk" and "a.dk" count as the
            // same FromDomain.
            var duplicate = ReplacementItems
                .GroupBy(r=>r.FromDomain.ToLowerInvariant())
                .FirstOrDefault(g => g.Count() > 1)?.Key;

            if (duplicate != null)
            {
                throw new Exception("FromDomain must be unique: " + duplicate);
            }
        }

        private readonly IDatabaseUpdateRepository databaseUpdateRepository;
        private readonly INgDpDomainReplacementRepository ngDpDomainReplacementRepository;
        private readonly ISystemParameterRepository systemParameterRepository;
        private readonly IRootPassword rootPassword;
        private readonly ICryptoService cryptoService;
    }
}
