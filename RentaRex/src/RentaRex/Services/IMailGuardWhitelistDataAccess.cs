using System.Collections.Generic;
using System.Threading.Tasks;
using RentaRex.ViewModel.Dto;

namespace RentaRex.Services
{
    /// <summary>
    /// Reads and writes the whole mail guard whitelist at once.
    /// </summary>
    public interface IMailGuardWhitelistDataAccess
    {
        Task<List<MailGuardWhitelistItemDto>> GetMailGuardWhitelistItems();

        Task SaveMailGuardWhitelistItems(List<MailGuardWhitelistItemDto> items);
    }
}
