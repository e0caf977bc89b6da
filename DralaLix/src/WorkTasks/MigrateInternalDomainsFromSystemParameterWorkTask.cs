/*
 * Moves each customer's InternalDomains system parameter into custom mail-flow entries of type
 * Internal, then removes the parameter. Each value is split into domains, which are normalized and
 * validated, then inserted for that parameter's customer unless already present. The update time
 * is recorded only when at least one such parameter was found.
 */
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Extensions;
using DorneNia.Logging;
using DorneNia.Types;
using DorneNia.Validation;
using LorveTix.Repositories;
using System.Linq;

namespace DralaLix.WorkTasks
{
    [Service(typeof(MigrateInternalDomainsFromSystemParameterWorkTask), new System.Type[] { })]
    public class MigrateInternalDomainsFromSystemParameterWorkTask : IWorkTask
    {
        private readonly ISystemParameterRepository systemParameterRepository;
        private readonly ICustomMailFlowEntityRepository customMailFlowEntityRepository;
        private readonly IDatabaseUpdateRepository databaseUpdateRepository;

        public MigrateInternalDomainsFromSystemParameterWorkTask() { }

        public MigrateInternalDomainsFromSystemParameterWorkTask(ISystemParameterRepository systemParameterRepository,
            ICustomMailFlowEntityRepository customMailFlowEntityRepository,
            IDatabaseUpdateRepository databaseUpdateRepository)
        {
            this.systemParameterRepository = systemParameterRepository;
            this.customMailFlowEntityRepository = customMailFlowEntityRepository;
            this.databaseUpdateRepository = databaseUpdateRepository;
        }

        public void Execute()
        {
            // Set as soon as any InternalDomains parameter exists, even a blank one, since every
            // one is deleted.
            var dataUpdated = false;
            systemParameterRepository.GetAllOfType(SystemParameterType.InternalDomains).ForEach(s =>
            {
                // Loaded once per parameter, before any inserts for it.
                var existingItems = customMailFlowEntityRepository.GetAllByCustomer(s.Customer);
                if(string.IsNullOrWhiteSpace(s.Value) == false)
                {
                    LocalSerilogLogger.Information(s.Customer, $"SystemParameter InternalDomains is moved to to custom mail flow items: {s.Value}");
                    // Example: "Foo.com; bar.org,foo.com" splits on ";" and "," into three parts.
                    // Each is passed through TrimmSpecialCharacters, trimmed and lowercased to
                    // "foo.com", "bar.org", "foo.com". A part is kept only if "abc@" plus the
                    // domain is a valid address. If both pass, Distinct leaves "foo.com" and
                    // "bar.org".
                    var values = s.Value.Split(new []{";", ","}, System.StringSplitOptions.RemoveEmptyEntries)
                        .Where(i => string.IsNullOrWhiteSpace(i) == false)
                        .Select(i => i.TrimmSpecialCharacters().Trim().ToLowerInvariant())
                        .Where(i => EmailValidation.IsValid("abc@" + i))
                        .Distinct()
                        .ToList();

                    foreach (var item in values)
                    {
                        // Skips domains the customer already has as INTERNAL, ignoring case, so
                        // running again adds no duplicates; duplicates within one value were
                        // removed above (the domain and customer are the key of the row).
                        if(!existingItems.Any(c => c.MailFlowType == CustomMailFlowType.Internal && c.MailAddressOrDomain.Equals(item, System.StringComparison.InvariantCultureIgnoreCase)))
                        {
                            customMailFlowEntityRepository.Insert(new LorveTix.Entities.CustomMailFlowEntity
                            {
                                Customer = s.Customer,
                                MailFlowType = CustomMailFlowType.Internal,
                                MailAddressOrDomain = item
                            });
                        }
                    }
                    

                }
                // Deleted whether or not any domain was taken from it, so a blank value is simply
                // dropped.
                systemParameterRepository.Delete(s);
                dataUpdated = true;
            });

            // No update time is recorded when no InternalDomains parameter existed.
            if (dataUpdated)
            {
                databaseUpdateRepository.UpdateLatest(Time.Now());
            }
        }
    }
}
