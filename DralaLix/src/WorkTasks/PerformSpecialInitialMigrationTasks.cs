/*
 * Moves eBoks signature settings out of two per-customer system parameters and into the secured
 * mailboxes as a signing material type. Each content-type parameter is paired with the
 * signature-sys-id parameter of the same customer. When both values are non-blank, each qualifying
 * mailbox without a signing material type gets one, together with the sys id, and both parameters
 * are deleted.
 */
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Logging;
using DorneNia.Types;
using LorveTix.Repositories;
using Newtonsoft.Json;
using System.Linq;

namespace DralaLix.WorkTasks
{
    [Service(typeof(PerformSpecialInitialMigrationTasks), new System.Type[] { })]
    public class PerformSpecialInitialMigrationTasks : IWorkTask
    {
        private readonly ISystemParameterRepository systemParameterRepository;
        private readonly IMailBoxRepository mailBoxRepository;
        private readonly IDatabaseUpdateRepository updateRepository;

        public PerformSpecialInitialMigrationTasks()
        {
        }

        public PerformSpecialInitialMigrationTasks(ISystemParameterRepository systemParameterRepository, IMailBoxRepository mailBoxRepository, IDatabaseUpdateRepository updateRepository)
        {
            this.systemParameterRepository = systemParameterRepository;
            this.mailBoxRepository = mailBoxRepository;
            this.updateRepository = updateRepository;
        }

        public void Execute()
        {
            var deleteParams = false;
            var contentTypes = systemParameterRepository.GetAllOfType(SystemParameterType.EboksRestSignatureContentType);
            var signatures = systemParameterRepository.GetAllOfType(SystemParameterType.EboksRestSignatureSysId);
            foreach (var contentType in contentTypes)
            {
                // Only the first signature parameter of the same customer is used; a content type
                // without one is left in place.
                var sig = signatures.FirstOrDefault(s => s.Customer == contentType.Customer);
                if (sig is not null)
                {
                    if(string.IsNullOrWhiteSpace(contentType.Value) == false && string.IsNullOrWhiteSpace(sig.Value) == false)
                    {
                        // Only secured and secured-default-tunnel mailboxes that are not send-as
                        // mailboxes are changed.
                        var boxes = mailBoxRepository.GetAllByCustomer(contentType.Customer).Where(m => (m.MailBoxType == MailBoxType.SecuredMailBox || m.MailBoxType == MailBoxType.SecuredDefaultTunnelMailBox) && m.SendAsMailBox == false);
                        foreach (var box in boxes)
                        {
                            // Blank JSON gives an empty list. Otherwise entries are sorted by
                            // Order, with null sorting last as int.MaxValue, then by Name, before
                            // a new entry may be appended at the end.
                            var materialTypes = string.IsNullOrWhiteSpace(box.EboksMaterialTypes) ? new() : JsonConvert.DeserializeObject<System.Collections.Generic.List<EboksMaterialType>>(box.EboksMaterialTypes).OrderBy(e => e.Order ?? int.MaxValue).ThenBy(e => e.Name).ToList();
                            // Mailboxes that already have a signing entry are left as they are, so
                            // running this again adds no second one.
                            if (materialTypes.Any(e => e.Sign) == false)
                            {
                                materialTypes.Add(new EboksMaterialType { Cpr = true, Cvr = true, Lookup = true, Name = "Underskrift", Sign = true, Type = contentType.Value });
                                box.EboksSignatureSysId = sig.Value;
                                box.EboksMaterialTypes = JsonConvert.SerializeObject(materialTypes);
                            }
                        }
                        // Set for the customer even if no mailbox was changed; a pair with a blank
                        // value is kept and not deleted.
                        deleteParams = true;

                        systemParameterRepository.Delete(sig);
                        systemParameterRepository.Delete(contentType);
                    }
                    
                }

                
            }
            // The update time and log entry are written only when at least one pair was migrated.
            if(deleteParams)
            {
                updateRepository.UpdateLatest(DorneNia.Types.Time.Now());
                LocalSerilogLogger.Information(null, "The database was migrated, where Signature information is moved to the secure mailboxes as normal material types");
            }
        }
    }
}
