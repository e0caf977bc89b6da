/*
 * Brings the stored tunnel mailbox entities in line with the incoming TunnelMailBoxes list.
 * Execute first checks the list for clashing entries and then deletes stored rows that are blank
 * or whose domain no longer appears in the list. It then groups the list by lowercased domain,
 * uses DomainHasChanges to compare each group with the stored rows, and replaces every row of a
 * changed domain. It ends by recording the current time through the update repository.
 * TunnelMailBoxes must be set and the two-argument constructor used before Execute runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using DorneNia.Container;
using DorneNia.Extensions;
using DorneNia.Types;
using LorveTix.Entities;
using LorveTix.Repositories;
using log4net;

namespace DralaLix.WorkTasks
{
    [Service(typeof(SaveAllTunnelMailBoxesWorkTask), new Type[] { })]
    public class SaveAllTunnelMailBoxesWorkTask : IWorkTask
    {
        private readonly ITunnelMailBoxRepository tunnelMailBoxRepository;
        private readonly IDatabaseUpdateRepository databaseUpdateRepository;

        public SaveAllTunnelMailBoxesWorkTask()
        {
        }

        // Execute needs both repositories; the parameterless constructor above leaves them null.
        public SaveAllTunnelMailBoxesWorkTask(ITunnelMailBoxRepository tunnelMailBoxRepository, IDatabaseUpdateRepository databaseUpdateRepository)
        {
            this.tunnelMailBoxRepository = tunnelMailBoxRepository;
            this.databaseUpdateRepository = databaseUpdateRepository;
        }

        // Every entry needs a non-null MailBoxDomaine, because the grouping calls ToLower on it.
        public List<DorneNia.Types.TunnelMailBox> TunnelMailBoxes { get; set; }

        /// <summary>
        /// Brings the stored tunnel mailboxes in line with TunnelMailBoxes: obsolete entries are
        /// removed, and the entries of a domain are replaced only when that domain has changes.
        /// </summary>
        public void Execute()
        {
            // Throws before anything is changed when the list has duplicates.
            ValidateTunnelMailBoxes();

            // Copied into a list so that deleted rows can also be dropped from this in-memory
            // copy.
            var storedTunnelMailBoxes = tunnelMailBoxRepository.GetAll().ToList();
            // ToList takes a snapshot of the matches, so removing items inside the loop does not
            // change the sequence being enumerated.
            foreach (var obsolete in storedTunnelMailBoxes.Where(IsObsoleteTunnelMailBox).ToList())
            {
                tunnelMailBoxRepository.Delete(obsolete);
                // Dropping the row here keeps the domain loop below from deleting it a second
                // time.
                storedTunnelMailBoxes.Remove(obsolete);
            }

            // Domains are matched ignoring case, as in the validation.
            foreach (var domainTunnelMails in TunnelMailBoxes.GroupBy(t => t.MailBoxDomaine.ToLower()))
            {
                // For example, the key "abc" matches stored rows with "ABC" or "Abc".
                var dbDomainTunnelMails = storedTunnelMailBoxes.Where(t => t.MailBoxDomaine.Equals(domainTunnelMails.Key, StringComparison.InvariantCultureIgnoreCase)).ToList();
                if (!DomainHasChanges(dbDomainTunnelMails, domainTunnelMails.ToList()))
                    continue;

                // Replacement is all or nothing: one differing entry causes every stored row of
                // the domain to be deleted and every incoming entry to be inserted.
                dbDomainTunnelMails.ForEach(tunnelMailBoxRepository.Delete);
                foreach (var t in domainTunnelMails)
                {
                    tunnelMailBoxRepository.Insert(new LorveTix.Entities.TunnelMailBox { Name = t.Name, MailBoxDomaine = t.MailBoxDomaine, MailBox = t.MailBox, ValidFrom = t.ValidFrom });
                }
            }

            // Runs even when no domain changed.
            databaseUpdateRepository.UpdateLatest(Time.Now());
        }

        private bool DomainHasChanges(List<LorveTix.Entities.TunnelMailBox> dbDomainTunnelMails, List<DorneNia.Types.TunnelMailBox> domainTunnelMails)
        {
            if (dbDomainTunnelMails.Count != domainTunnelMails.Count)
                return true;

            // Both sides are sorted by ValidFrom, with null treated as MinValue, so entries pair
            // up by position; validation makes incoming ValidFrom values distinct within a domain.
            var dbArray = dbDomainTunnelMails.OrderBy(m => m.ValidFrom ?? DateTime.MinValue).ToArray();
            var apiArray = domainTunnelMails.OrderBy(m => m.ValidFrom ?? DateTime.MinValue).ToArray();

            for (int i = 0; i < dbArray.Length; i++)
            {
                // MailBoxDomaine is not compared, so a change only in the letter case of the
                // domain does not trigger a replacement.
                if (dbArray[i].MailBox == apiArray[i].MailBox && dbArray[i].Name == apiArray[i].Name && dbArray[i].ValidFrom == apiArray[i].ValidFrom)
                    continue;

                return true;
            }

            return false;
        }

        private bool ValidateTunnelMailBoxes()
        {
            // Example: two "abc" entries, one with a null ValidFrom and one with MinValue,
            // collapse into one ValidFrom group, 1 is not 2, so "abc" is flagged.
            var duplicateDomainTunnelMails = TunnelMailBoxes
                .GroupBy(t => t.MailBoxDomaine.ToLower())
                .Where(g => g.Count() > 1 && 
                    g.Select(t => t.ValidFrom ?? DateTime.MinValue)
                    .GroupBy(t => t)
                    .Count() != g.Count()
            )
            .Select(g => g.Key)
            .JoinToString(Environment.NewLine);

            if ( !string.IsNullOrEmpty(duplicateDomainTunnelMails))
                throw new Exception("Unable to save: A Tunnel MailDomain must be unique or ValidFrom must be different for entries of the same domain. This is not the case for the following domains:" + Environment.NewLine + duplicateDomainTunnelMails);

            return string.IsNullOrEmpty(duplicateDomainTunnelMails);
        }

        private bool IsObsoleteTunnelMailBox(LorveTix.Entities.TunnelMailBox t)
        {
            // A null or blank MailBox or MailBoxDomaine marks the row as obsolete before Equals is
            // reached, so Equals is never called on a null domain.
            return string.IsNullOrWhiteSpace(t.MailBox) || string.IsNullOrWhiteSpace(t.MailBoxDomaine) || !TunnelMailBoxes.Any(m => t.MailBoxDomaine.Equals(m.MailBoxDomaine, StringComparison.InvariantCultureIgnoreCase));
        }

    }
}
