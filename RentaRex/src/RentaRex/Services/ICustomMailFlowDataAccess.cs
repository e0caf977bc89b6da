using System.Collections.Generic;
using System.Threading.Tasks;
using DorneNia.Types;

namespace RentaRex.Services
{
    /// <summary>
    /// Reads and writes all custom mail flow items at once.
    /// </summary>
    public interface ICustomMailFlowDataAccess
    {
        Task<List<CustomMailFlow>> GetCustomMailFlowItems();

        Task SaveCustomMailFlowItems(List<CustomMailFlow> items);
    }
}
