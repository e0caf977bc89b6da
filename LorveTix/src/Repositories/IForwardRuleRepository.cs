/*
 * Repository contract for forward rules, with per-customer listing and deletion on top of
 * IRepository.
 */
using LorveTix.Entities;
using System.Collections.Generic;

namespace LorveTix.Repositories
{
    public interface IForwardRuleRepository : IRepository<ForwardRuleEntity>
    {
        List<ForwardRuleEntity> GetAllByCustomer(string customer);
        void DeleteByCustomer(string customer);
    }
}
