using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Extensions;
using DorneNia.Types;
using SyraVan.Crypto;
using LorveTix.Repositories;
using LorveTix.Services;

namespace DralaLix.WorkTasks
{
    /// <summary>
    /// Stores a customer's system parameters in the form GetAllSystemParametersWorkTask lists them:
    /// a changed entry is stored (secure values encrypted with the root password), an unchanged one
    /// carries the built-in default and removes the stored row. Types missing from the list, such as
    /// hidden ones, stay as stored.
    /// </summary>
    [Service(typeof(SaveAllSystemParametersWorkTask))]
    public class SaveAllSystemParametersWorkTask : IWorkTask
    {
        private readonly ISystemParameterRepository systemParameterRepository;
        private readonly IDatabaseUpdateRepository databaseUpdateRepository;
        private readonly IRootPassword rootPassword;
        private readonly ICryptoService crypto;

        public SaveAllSystemParametersWorkTask()
        {
        }

        public SaveAllSystemParametersWorkTask(ISystemParameterRepository systemParameterRepository, IDatabaseUpdateRepository databaseUpdateRepository, IRootPassword rootPassword, ICryptoService crypto)
        {
            this.systemParameterRepository = systemParameterRepository;
            this.databaseUpdateRepository = databaseUpdateRepository;
            this.rootPassword = rootPassword;
            this.crypto = crypto;
        }

        public string Customer { get; set; }

        public List<SystemParameter> SystemParameters { get; set; }

        public void Execute()
        {
            // A blank customer falls back to "default", and the property keeps that value
            // afterwards.
            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            var storedParameters = systemParameterRepository.GetAllByCustomer(Customer);

            foreach (var parameter in SystemParameters)
            {
                // General parameters are read from the "default" customer for every customer, so
                // they are stored only there.
                if (parameter.IsGeneral && Customer != "default")
                {
                    continue;
                }

                var stored = storedParameters.FirstOrDefault(p => p.ParameterType == parameter.SystemParameterType);
                if (!parameter.Changed)
                {
                    if (stored != null)
                    {
                        systemParameterRepository.Delete(stored);
                    }
                    continue;
                }

                // The reverse of the decryption in GetAllSystemParametersWorkTask: secure values are
                // encrypted with the root password (256 with IV) when one exists.
                var value = parameter.Value;
                if (LorveTix.Entities.SystemParameter.GetDescriptionAttribute(parameter.SystemParameterType)?.DescriptionType == DescriptionType.SecureString
                    && !string.IsNullOrEmpty(value) && !value.IsAesEncryptedWithIv() && rootPassword.HasPassword())
                {
                    value = crypto.Encrypt(value, rootPassword.GetPassword(), 256, true);
                }

                if (stored == null)
                {
                    systemParameterRepository.Insert(new LorveTix.Entities.SystemParameter { ParameterType = parameter.SystemParameterType, Customer = Customer, Value = value });
                }
                else
                {
                    stored.Value = value;
                }
            }

            databaseUpdateRepository.UpdateLatest(Time.Now());
        }
    }
}
