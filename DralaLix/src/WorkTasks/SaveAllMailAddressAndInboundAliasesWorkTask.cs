/*
 * Replaces a customer's stored list of unconfigured mail addresses and their inbound aliases, then
 * clears contact points in two organisation stores that refer to addresses no longer available,
 * and records an update time. Execute loads the stored records and the configured mailboxes, then
 * takes one of two paths. With InputDataProcessedWithErrors set, it only adds valid new addresses.
 * Otherwise it validates the input, which can throw, stops early if nothing changed, and else
 * deletes every stored record and inserts the input. The resulting address list is then checked
 * against NgDp and then Mit.dk contact points, and each store is saved only if something was
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Extensions;
using DorneNia.Logging;
using DorneNia.Types;
using DorneNia.Validation;
using SyraVan.Extensions;
using LorveTix.Repositories;

namespace DralaLix.WorkTasks
{
    [Service(typeof(SaveAllMailAddressAndInboundAliasesWorkTask))]
    public class SaveAllMailAddressAndInboundAliasesWorkTask : IWorkTask
    {
        private readonly IMailBoxRepository mailBoxRepository;
        private readonly IMailAddressAndInboundAliasesRepository mailAddressAndInboundAliasesRepository;
        private readonly IDatabaseUpdateRepository databaseUpdateRepository;
        private readonly IMitdkOrganisationRepository mitdkOrganisationRepository;
        private readonly INgDpOrganisationRepository ngDpOrganisationRepository;

        /// <summary>
        /// Leaves every repository field null; the fields are readonly, so they cannot be set
        /// afterwards and Execute fails on its first repository call.
        /// </summary>
        public SaveAllMailAddressAndInboundAliasesWorkTask()
        {
        }

        public SaveAllMailAddressAndInboundAliasesWorkTask(
            IMailBoxRepository mailBoxRepository,
            IMailAddressAndInboundAliasesRepository mailAddressAndInboundAliasesRepository,
            IDatabaseUpdateRepository databaseUpdateRepository,
            IMitdkOrganisationRepository mitdkOrganisationRepository,
            INgDpOrganisationRepository ngDpOrganisationRepository)
        {
            this.mailBoxRepository = mailBoxRepository;
            this.mailAddressAndInboundAliasesRepository = mailAddressAndInboundAliasesRepository;
            this.databaseUpdateRepository = databaseUpdateRepository;
            this.mitdkOrganisationRepository = mitdkOrganisationRepository;
            this.ngDpOrganisationRepository = ngDpOrganisationRepository;
        }

        /// <summary>
        /// A null or whitespace value is overwritten with "default" at the start of Execute, so the
        /// caller sees the changed value afterwards.
        /// </summary>
        public string Customer { get; set; }

        /// <summary>
        /// On the normal path, invalid entries are removed from this list and invalid aliases from
        /// each entry's alias list, so the caller's objects are changed in place.
        /// </summary>
        public List<MailAddressAndInboundAliases> MailAddressAndInboundAliases { get; set; }

        /// <summary>
        /// When true, Execute only adds new addresses without aliases and never deletes stored
        /// records.
        /// </summary>
        public bool InputDataProcessedWithErrors { get; set; }

        public void Execute()
        {
            if (string.IsNullOrWhiteSpace(Customer))
                Customer = "default";

            // The stored records are read before any change, and later steps use this in-memory
            // list even after the records are deleted.
            var existingItemsFromDb = mailAddressAndInboundAliasesRepository.GetAllByCustomer(Customer);
            var allMailBoxes = mailBoxRepository.GetAllByCustomer(Customer);
            // Lowercased, distinct, non-blank stored addresses; Execute keeps this list in step
            // with inserts and deletes and later hands it to the contact-point checks.
            var allAvailableUnconfiguredMailaddresses = existingItemsFromDb.Select(m => m.MailAddress?.ToLowerInvariant()).Where(a => !string.IsNullOrWhiteSpace(a)).Distinct().ToList();

            if (InputDataProcessedWithErrors)
            {
                LocalSerilogLogger.Information(Customer, "SaveAllMailAddressAndInboundAliasesWorkTask: Because of Input data processing error we only add new unconfigured mailboxes without MailAliases if they do not already exist as either a mailbox or an Alias");

                var allMailBoxAndAliases = allMailBoxes.SelectMany(m => (m.InboundMailAliases ?? "").Trim().Split(new[] {";"}, StringSplitOptions.RemoveEmptyEntries).Concat(new[] {m.MailAddress})).Where(a => !string.IsNullOrWhiteSpace(a)).ToList();
                var allMailAddressAndAliases = existingItemsFromDb.SelectMany(m => (m.InboundMailAliases ?? "").Trim().Split(new[] {";"}, StringSplitOptions.RemoveEmptyEntries).Concat(new[] {m.MailAddress})).Where(a => !string.IsNullOrWhiteSpace(a)).ToList();

                foreach (var item in MailAddressAndInboundAliases)
                {
                    // The trimmed form is the value that is validated, compared and stored.
                    var mailadd = item.MailAddress.TrimMailAddress(true);
                    var ok = EmailValidation.IsValid(mailadd);
                    if (!ok)
                    {   // Invalid mail address we ignore it
                        LocalSerilogLogger.Warning(Customer, "SaveAllMailAddressAndInboundAliasesWorkTask: unconfigured mail address ignored because it not valid: " + mailadd);
                        continue;
                    }
                    // Both checks compare case-insensitively, so a configured mailbox, a
                    // configured alias, a stored address or a stored alias all block the insert.
                    var alreadyExist = allMailBoxAndAliases.Exists(m => m.Equals(mailadd, StringComparison.InvariantCultureIgnoreCase));
                    var alreadyExist2 = allMailAddressAndAliases.Exists(m => m.Equals(mailadd, StringComparison.InvariantCultureIgnoreCase));
                    if (!alreadyExist && !alreadyExist2)
                    {
                        var newItem = new LorveTix.Entities.MailAddressAndInboundAliases
                        {
                            Customer = Customer,
                            MailAddress = mailadd,
                            InboundMailAliases = null
                        };

                        mailAddressAndInboundAliasesRepository.Insert(newItem);
                        // Adding the new address here makes a repeat of it later in the same input
                        // count as already existing.
                        allMailAddressAndAliases.Add(mailadd);

                        allAvailableUnconfiguredMailaddresses.Add(mailadd.ToLowerInvariant());
                    }
                    else
                    {
                        LocalSerilogLogger.Warning(Customer, "SaveAllMailAddressAndInboundAliasesWorkTask: unconfigured mail address ignored because it already exist: " + mailadd);
                    }
                }
            }
            else
            {
                // Runs before any deletion, so if validation throws, the stored records are left
                // unchanged.
                ValidateAndFilterMailAddressAndInboundAliases();

                if (existingItemsFromDb.Count == MailAddressAndInboundAliases.Count)
                {   // There was the same amount but some times we can have changed MailAddress so we need to check further
                    var hasChanges = false;
                    foreach (var dbItem in existingItemsFromDb)
                    {
                        // The trimmed input address is compared case-insensitively with the stored
                        // address exactly as stored.
                        var newItem = MailAddressAndInboundAliases.FirstOrDefault(m => m.MailAddress.TrimMailAddress(true).Equals(dbItem.MailAddress, StringComparison.InvariantCultureIgnoreCase));
                        if (newItem == null)
                        {
                            hasChanges = true;
                            break;
                        }
                        // A null input alias list is not treated as a change, because the insert
                        // below keeps the stored aliases in that case. Otherwise the joined,
                        // trimmed aliases must equal the stored string exactly, so a difference in
                        // casing counts as a change.
                        if (newItem.InboundMailAliases != null && newItem.InboundMailAliases.Select(a => a.TrimMailAddress(true)).JoinToString(";") != dbItem.InboundMailAliases)
                        {
                            hasChanges = true;
                            break;
                        }
                    }
                    // Returning here also skips the contact-point checks and the update-time
                    // write.
                    if (!hasChanges)
                    {
                        LocalSerilogLogger.Information(Customer, "No changes were found in unconfigured mailboxes compared to the database");
                        return;
                    }
                }

                // Every stored record is removed, and its address is taken out of the available
                // list, before the input is inserted again.
                existingItemsFromDb.ForEach(i =>
                {
                    mailAddressAndInboundAliasesRepository.Delete(i);
                    allAvailableUnconfiguredMailaddresses.Remove(i.MailAddress.ToLowerInvariant());
                });

                foreach (var item in MailAddressAndInboundAliases)
                {
                    // The deleted entities are still held in memory, so their aliases can be
                    // carried over to the new record with the same address.
                    var existingDocInDb = existingItemsFromDb.FirstOrDefault(i => i.MailAddress.Equals(item.MailAddress.TrimMailAddress(true), StringComparison.InvariantCultureIgnoreCase));
                    var inboundMailAliases = item.InboundMailAliases?.Select(a => a.TrimMailAddress(true)).JoinToString(";") ?? existingDocInDb?.InboundMailAliases;

                    var newDocToInsert = new LorveTix.Entities.MailAddressAndInboundAliases
                    {
                        Customer = Customer,
                        MailAddress = item.MailAddress.TrimMailAddress(true),
                        InboundMailAliases = inboundMailAliases
                    };

                    mailAddressAndInboundAliasesRepository.Insert(newDocToInsert);

                    allAvailableUnconfiguredMailaddresses.Add(newDocToInsert.MailAddress.ToLowerInvariant());
                }
            }


            // Available addresses are the unconfigured ones plus those of secured or secured
            // default tunnel mailboxes that are not send-as mailboxes, all lowercased and
            // distinct. Any contact point that refers to an address outside this list gets
            // cleared.
            var allAvailableMailAddresses = allAvailableUnconfiguredMailaddresses.Concat(allMailBoxes.Where(m => (m.MailBoxType == MailBoxType.SecuredMailBox || m.MailBoxType == MailBoxType.SecuredDefaultTunnelMailBox) && !m.SendAsMailBox)
                .Select(m => m.MailAddress?.ToLowerInvariant())).Where(a => !string.IsNullOrWhiteSpace(a)).Distinct().ToList();
            UpdateNgDpContactpointsIfNeeded(allAvailableMailAddresses);
            UpdateMitDkContactpointsIfNeeded(allAvailableMailAddresses);

            // Reached on both paths, but not after the early return or a validation exception.
            databaseUpdateRepository.UpdateLatest(Time.Now());
        }

        /// <summary>
        /// Loads all Mit.dk organisations through their read task and lowercases each contact
        /// point's secure address before the lookup, since the list is lowercase. Each missing
        /// reference is set to null and the contact point is deactivated. If any changed, all
        /// organisations are saved together in one call to the save task.
        /// </summary>
        private void UpdateMitDkContactpointsIfNeeded(List<string> allAvailableMailAddresses)
        {
            var allMitDkOrganisations = new GetAllMitdkOrganisationsWorkTask(mitdkOrganisationRepository) { Customer = Customer };
            allMitDkOrganisations.Execute();

            var hasChanges = false;
            foreach (var organisation in allMitDkOrganisations.Organisations)
            {
                foreach (var contactPoint in organisation.ContactPoints)
                {
                    if (contactPoint.SecureMailBoxMailAddress != null && !allAvailableMailAddresses.Contains(contactPoint.SecureMailBoxMailAddress.ToLowerInvariant()))
                    {
                        LocalSerilogLogger.Warning(Customer, "Mit.dk organization (Cvr:" + organisation.Cvr + ", Name:" + organisation.Name +
                                                             ") contains contactPoint " + contactPoint.Name + " with secure mailaddress " + contactPoint.SecureMailBoxMailAddress +
                                                             " that does not exist. Reference will be removed and contactPoint will be marked as ActiveInIxnebex = false");

                        contactPoint.SecureMailBoxMailAddress = null;
                        contactPoint.ActiveInIxnebex = false;
                        hasChanges = true;
                    }
                }
            }

            if (hasChanges)
            {
                new SaveAllMitdkOrganisationsWorkTask(mailBoxRepository, mitdkOrganisationRepository, databaseUpdateRepository, mailAddressAndInboundAliasesRepository)
                    {
                        Customer = Customer,
                        Organisations = allMitDkOrganisations.Organisations
                    }.Execute();
            }
        }

        /// <summary>
        /// Mirrors the Mit.dk check for NgDp organisations, using the NgDp read and save tasks and
        /// repository.
        /// </summary>
        private void UpdateNgDpContactpointsIfNeeded(List<string> allAvailableMailAddresses)
        {
            var allNgDpOrganisations = new GetAllNgDpOrganisationsWorkTask(ngDpOrganisationRepository) { Customer = Customer };
            allNgDpOrganisations.Execute();

            var hasChanges = false;
            foreach (var organisation in allNgDpOrganisations.Organisations)
            {
                foreach (var contactPoint in organisation.ContactPoints)
                {
                    if (contactPoint.SecureMailBoxMailAddress != null && !allAvailableMailAddresses.Contains(contactPoint.SecureMailBoxMailAddress.ToLowerInvariant()))
                    {
                        LocalSerilogLogger.Warning(Customer,  "NgDp organization (Cvr:" + organisation.Cvr + ", Name:" + organisation.Name +
                                                              ") contains contactPoint " + contactPoint.Name + " with secure mailaddress " + contactPoint.SecureMailBoxMailAddress +
                                                              " that does not exist. Reference will be removed and contactPoint will be marked as ActiveInIxnebex = false");

                        contactPoint.SecureMailBoxMailAddress = null;
                        contactPoint.ActiveInIxnebex = false;
                        hasChanges = true;
                    }
                }
            }

            if (hasChanges)
            {
                new SaveAllNgDpOrganisationsWorkTask(mailBoxRepository, ngDpOrganisationRepository, databaseUpdateRepository, mailAddressAndInboundAliasesRepository)
                    {
                        Customer = Customer,
                        Organisations = allNgDpOrganisations.Organisations
                    }.Execute();
            }
        }


        /// <summary>
        /// Filters out invalid input, then throws on the first rule broken: duplicate aliases,
        /// duplicate addresses, an address also used as an alias, or an address or alias already on
        /// a configured mailbox.
        /// </summary>
        private void ValidateAndFilterMailAddressAndInboundAliases()
        {
            // The loop runs over this copy because removing from a List while enumerating that
            // same list throws InvalidOperationException.
            var mailAddressAndInboundAliases = MailAddressAndInboundAliases.ToList();   // Copy to we can remove from the original
            var allMailAliaes = new List<string>();
            var allMailAddresses = new List<string>();

            foreach (var item in mailAddressAndInboundAliases)
            {
                var mailadd = item.MailAddress.TrimMailAddress(true);
                var ok = EmailValidation.IsValid(mailadd);
                if (!ok)
                {   // Invalid mail address we ignore it and the mail aliases below it if any
                    // The whole entry is dropped, so its aliases are never checked or counted.
                    MailAddressAndInboundAliases.Remove(item);
                    LocalSerilogLogger.Warning(Customer, "ValidateAndFilterMailAddressAndInboundAliases: Invalid mail address ignored: " + item.MailAddress);
                    continue;
                }

                allMailAddresses.Add(mailadd);

                if (item.InboundMailAliases != null)
                {
                    // Iterates a copy so that invalid aliases can be removed from the entry's own
                    // list.
                    foreach (var alias in item.InboundMailAliases.ToList())
                    {
                        var mailAlias = alias.TrimMailAddress(true);
                        ok = EmailValidation.IsValid(mailAlias);
                        if (!ok)
                        {   // Invalid alias we ignore it
                            LocalSerilogLogger.Warning(Customer, "ValidateAndFilterMailAddressAndInboundAliases: Invalid MailAlias " + mailAlias + " for mail address ignored: " + item.MailAddress);
                            // Removes the original, untrimmed value, which is the one held in the
                            // list.
                            item.InboundMailAliases.Remove(alias);
                        }
                        else
                        {
                            allMailAliaes.Add(alias.TrimMailAddress(true));
                        }
                    }
                }
            }

            var dup = allMailAliaes.GroupBy(m => m).FirstOrDefault(g => g.Count() > 1);
            if (dup != null)
            {
                throw new Exception("InboundMailAliases specified must be unique across all unconfigured mailboxes. " + dup.Key + " was found multiple places");
            }
            var dup2 = allMailAddresses.GroupBy(m => m).FirstOrDefault(g => g.Count() > 1);
            if (dup2 != null)
            {
                throw new Exception("The mail address specified must be unique across all unconfigured mailboxes. " + dup2.Key + " was found multiple places");
            }

            // Compares case-insensitively, so an address listed as its own alias is also rejected.
            var mailAddressSpecifiedAsAlias = allMailAddresses.FirstOrDefault(m => allMailAliaes.Any(a => m.Equals(a, StringComparison.InvariantCultureIgnoreCase)));
            if (mailAddressSpecifiedAsAlias != null)
            {
                throw new Exception("The mail address " + mailAddressSpecifiedAsAlias + " was found specified as an InboundMailAliases. This is not allowed");
            }

            var allUnconfiguredAddresses = allMailAddresses.Concat(allMailAliaes).ToList();

            // Configured mailboxes are flattened the same way as in Execute, into their aliases
            // plus their own address.
            var allConfiguredMailBoxesAndMailAliases = mailBoxRepository.GetAllByCustomer(Customer).SelectMany(m => (m.InboundMailAliases ?? "").Trim().Split(new[] {";"}, StringSplitOptions.RemoveEmptyEntries).Concat(new[] {m.MailAddress})).Where(a => !string.IsNullOrWhiteSpace(a)).ToList();

            // Reports only the first configured address, in mailbox order, that matches any
            // unconfigured address or alias case-insensitively.
            var mailAddressFoundAsMailAddressOrAlias = allConfiguredMailBoxesAndMailAliases.ToList().FirstOrDefault(m => allUnconfiguredAddresses.Any(a => m.Equals(a, StringComparison.InvariantCultureIgnoreCase)));
            if (mailAddressFoundAsMailAddressOrAlias != null)
            {
                throw new Exception("The mail address " + mailAddressFoundAsMailAddressOrAlias +
                                    " was found on configured mailboxes as mail address or inboundalias. This is not allowed, because all mail addresses must be unique");
            }
        }
    }
}
