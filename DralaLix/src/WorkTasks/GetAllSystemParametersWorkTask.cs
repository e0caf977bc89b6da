/*
 * Builds the full list of system parameters for a customer from several sources: the customer's
 * stored parameters that pass HasAttribute, the "default" customer's general parameters merged
 * over them, and each remaining SystemParameterType filled in with its DefaultDescriptionAttribute
 * text. Types marked Hide are then removed. Execute runs these steps in a fixed order on the
 * shared Parameters list, then decrypts AES values with the root password when enabled, applies
 * each type's regex filter, and sorts. Stored and general entries are flagged Changed; filled-in
 * defaults are not.
 */
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Extensions;
using SyraVan.Crypto;
using LorveTix.Repositories;
using LorveTix.Services;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace DralaLix.WorkTasks
{
    [Service(typeof(GetAllSystemParametersWorkTask))]
    public class GetAllSystemParametersWorkTask : IWorkTask
    {
        private readonly ISystemParameterRepository systemParameterRepository;
        private readonly IRootPassword rootPassword;
        private readonly ICryptoService crypto;

        public GetAllSystemParametersWorkTask()
        {
            // Decryption is on by default in both constructors; set DecryptSecureStrings to false
            // before Execute to keep encrypted values as stored.
            DecryptSecureStrings = true;
        }
        public GetAllSystemParametersWorkTask(ISystemParameterRepository systemParameterRepository, IRootPassword rootPassword, ICryptoService crypto)
        {
            DecryptSecureStrings = true;
            this.systemParameterRepository = systemParameterRepository;
            this.rootPassword = rootPassword;
            this.crypto = crypto;
        }

        public string Customer { get; set; }
        public bool DecryptSecureStrings { get; set; }
        public List<SystemParameter> Parameters { get; private set; }

        public void Execute()
        {
            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            // Each stored row that passes HasAttribute becomes a SystemParameter with Changed set
            // to true.
            Parameters = (
                from m in systemParameterRepository.GetAllByCustomer(Customer).ToList()
                where m.HasAttribute()
                select new SystemParameter()
                {
                    SystemParameterType = m.ParameterType,
                    Changed = true,
                    Value = m.Value
                }).ToList();

            // Hiding runs after the general merge, so a hidden type is removed even if a general
            // parameter supplied it. Decryption runs before filtering, so the regex sees decrypted
            // text.
            UpdateGeneralParameters();
            AddMissingDefaultParameterTypesAndRemoveItemsToHide();
            DoParameterDecryptionIfRequired();
            ApplyFilter();

            // The sort key "0" for Changed and "1" otherwise puts stored or general values before
            // filled-in defaults. Within each group, types sort by enum name as a string, not by
            // numeric value.
            Parameters = Parameters.OrderBy(m => m.Changed ? "0" : "1").ThenBy(m => m.SystemParameterType.ToString()).ToList();
        }

        private void ApplyFilter()
        {
            foreach (var sysParam in Parameters)
            {
                var filter = GetFilter(sysParam.SystemParameterType);
                // A filter applies only when both the type's RegExFilter and the value are
                // non-empty, and every match is deleted, e.g. filter "\s" turns "a b" into "ab".
                if (!string.IsNullOrEmpty(filter) && !string.IsNullOrEmpty(sysParam.Value))
                {
                    sysParam.Value = Regex.Replace(sysParam.Value, filter, "");
                }

                var type = GetDescriptionType(sysParam.SystemParameterType);
                // Values of types whose description requires a host path are lowercased; a null
                // value stays null.
                if (type == DescriptionType.PathMustExistInFileSystemOnHost)
                {
                    sysParam.Value = sysParam.Value?.ToLower();
                }
            }
        }

        private void DoParameterDecryptionIfRequired()
        {
            if (DecryptSecureStrings)
            {
                Parameters.ForEach(p =>
                {
                    // A value is decrypted only when it is recognised as AES-encrypted with IV and
                    // a root password is set; all other values are left unchanged.
                    if (p.Value.IsAesEncryptedWithIv() && rootPassword.HasPassword())
                    {
                        p.Value = crypto.Decrypt(p.Value, rootPassword.GetPassword(), 256);
                    }
                });
            }
        }

        private void UpdateGeneralParameters()
        {
            // Reads the "default" customer's general parameters. For each type already in
            // Parameters, the value is overwritten and marked Changed; otherwise the default row
            // is appended. When Customer is itself "default", this re-applies rows already loaded.
            foreach (var defaultParam in (
                from p in systemParameterRepository.GetAllByCustomer("default")
                where p.IsGeneral()
                select new SystemParameter()
                {
                    SystemParameterType = p.ParameterType,
                    Changed = true,
                    Value = p.Value
                }).ToList())
            {
                var currentParameter = Parameters.FirstOrDefault(p => p.SystemParameterType == defaultParam.SystemParameterType);
                if (currentParameter != null)
                {
                    currentParameter.Changed = true;
                    currentParameter.Value = defaultParam.Value;
                }
                else
                {
                    Parameters.Add(defaultParam);
                }
            }
        }

        private void AddMissingDefaultParameterTypesAndRemoveItemsToHide()
        {
            // Walks every public static field of the SystemParameterType enum, i.e. each enum
            // member. Each member must carry a DefaultDescriptionAttribute, or First throws.
            typeof(SystemParameterType).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).ForEach(f =>
            {
                var parameterType = (SystemParameterType)f.GetValue(f);
                var defaultAttr = (DefaultDescriptionAttribute)f.GetCustomAttributes(typeof(DefaultDescriptionAttribute)).First();

                // Add default values
                if (Parameters.All(m => m.SystemParameterType != parameterType))
                {
                    // A filled-in entry takes the attribute's Description as its value and does
                    // not set Changed, so it sorts after stored values.
                    var description = defaultAttr.Description;
                    Parameters.Add(new SystemParameter()
                    {
                        SystemParameterType = parameterType,
                        Value = description
                    });
                }

                // Remove hidden items
                if (defaultAttr.Hide)
                {
                    // The block above guarantees an entry of this type exists, so First finds one;
                    // only the first entry of that type is removed.
                    Parameters.Remove(Parameters.First(p => p.SystemParameterType == parameterType));
                }
            });
        }

        /// <summary>
        /// Both lookups return null when GetDescriptionAttribute yields null for the type.
        /// </summary>
        private string GetFilter(SystemParameterType type)
        {
            return LorveTix.Entities.SystemParameter.GetDescriptionAttribute(type)?.RegExFilter;
        }

        private DescriptionType? GetDescriptionType(SystemParameterType type)
        {
            return LorveTix.Entities.SystemParameter.GetDescriptionAttribute(type)?.DescriptionType;
        }

    }
}
