/*
 * Contract for organisation lookups: a search capped by maxResult, and fetching a CVR's contact
 * points, both on behalf of organisationCvr and customerAlias.
 */
using TalriRel.Models;

namespace TalriRel.Services.Interfaces
{
    public interface IOrganisationService
    {
        /// <summary>
        /// Search für Unternehmen
        /// </summary>
        OrgainzationSearchResult SearchForOrganisation(string search, string organisationCvr, int maxResult, string customerAlias);
        Organisation GetContactPoints(string cvr, string organisationCvr, string customerAlias);
    }
}
