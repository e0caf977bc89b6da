/*
 * Lists and deletes forwarding rules for one customer, together with their dependent files,
 * headers, body and subject. Both methods eager-load the same four navigations. DeleteByCustomer
 * then removes each dependent through its own set on the context before removing the rule itself.
 * The rule is removed through the base Delete. Everything is only marked in the context, so the
 * caller's save makes it permanent.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using DorneNia.Container;
using LorveTix.Entities;

namespace LorveTix.Repositories
{
    /// <summary>
    /// Repository for ForwardRuleEntity
    /// </summary>
    [Service(typeof(IForwardRuleRepository))]
    public class ForwardRuleRepository : Repository<ForwardRuleEntity>, IForwardRuleRepository
    {
        private DataContext.IIxnebexContext context;

        public ForwardRuleRepository(DataContext.IIxnebexContext context)
            : base(context)
        {
            this.context = context;
        }

        public List<ForwardRuleEntity> GetAllByCustomer(string customer)
        {
            // The four Include calls load a rule's children in the same query, so callers get
            // fully populated rules.
            return GetAll()
                .Include(f => f.Files)
                .Include(f => f.Body)
                .Include(f => f.Subject)
                .Include(f => f.Headers)
                .Where(d => d.Customer == customer)
                .ToList();
        }

        public void DeleteByCustomer(string customer)
        {
            // The same includes are needed here so that the loop below can find every child to
            // delete.
            var all = GetAll()
                .Include(f => f.Files)
                .Include(f => f.Body)
                .Include(f => f.Subject)
                .Include(f => f.Headers)
                .Where(d => d.Customer == customer)
                .ToList();
            foreach (var one in all)
            {
                // Copying the collections first keeps each loop from enumerating a navigation
                // collection that the Remove calls may change.
                var files = one.Files.ToList();
                foreach (var file in files)
                {
                    context.ForwardRuleFiles.Remove(file);
                }
                var headers = one.Headers.ToList();
                foreach (var header in headers)
                {
                    context.ForwardRuleHeaders.Remove(header);
                }
                // Body and Subject are single references that a rule may lack. Only a non-null one
                // is removed.
                if (one.Body != null)
                {
                    context.ForwardRuleBody.Remove(one.Body);
                }
                if (one.Subject != null)
                {
                    context.ForwardRuleSubject.Remove(one.Subject);
                }
                // The rule's links to the removed children are emptied before the rule itself is
                // marked deleted.
                one.Files.Clear();
                one.Body = null;
                one.Subject = null;
                one.Headers.Clear();
                Delete(one);
            }
        }
    }
}
