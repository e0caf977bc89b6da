/*
 * Repository contract for system parameters, adding per-customer listing and deletion plus
 * filtering by SystemParameterType.
 */
using DorneNia.EnumTypes;
using LorveTix.Entities;
using System.Collections.Generic;

namespace LorveTix.Repositories
{
    public interface ISystemParameterRepository : IRepository<SystemParameter>
    {
        List<SystemParameter> GetAllByCustomer(string customer);
        void DeleteByCustomer(string customer);
        List<SystemParameter> GetAllOfType(SystemParameterType type);
    }
}
