using System.Collections.Generic;
using System.Threading.Tasks;
using RentaRex.ViewModel.Dto;

namespace RentaRex.Services
{
    /// <summary>
    /// NgDP organisations, their contact points and the secure mailboxes they may be bound to.
    /// </summary>
    public interface INgDpDataAccess
    {
        Task<List<string>> GetAllSecureMailboxAddresses();

        Task<List<NgDpOrganisationDto>> GetNgDpOrganisations(List<string> secureMailboxAddresses);

        /// <summary>
        /// Replaces the organisation's contact points with those NgDP has for its Cvr, keeping the
        /// stored settings of contact points that are still there.
        /// </summary>
        Task UpdateContactPointsFromNgDp(NgDpOrganisationDto selectedOrganisation, List<string> secureMailboxAddresses);

        Task SaveNgDpOrganisations(List<NgDpOrganisationDto> organisations);

        bool SupportsGeneralNgDpConfiguration();
    }
}
