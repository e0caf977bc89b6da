/*
 * Looks up NgDP organisations over REST through SendGetRequest of the base class, passing on the
 * caller's organisation Cvr and customer alias. Search results are deserialized as they arrive.
 * The contact point lookup reads the answer field by field and turns any failure into an
 * Organisation that carries only InfoOnError.
 */
using System;
using System.Collections.Generic;
using DorneNia.Container;
using SyraVan.Certificates;
using BraraTor;
using TalriRel.Models;
using TalriRel.Services.Interfaces;
using Newtonsoft.Json;

namespace TalriRel.Services
{
    /// <summary>
    /// NgDP organisations: GET /organisations/?search= (paged, like /events/) and GET
    /// /organisations/{cvr} with the organisation's contact points.
    /// </summary>
    [Service(typeof(IOrganisationService))]
    public class OrganisationService : BaseRestRequestSenderService, IOrganisationService
    {
        public OrganisationService(IDataAccessCache dataAccessCache, ICertificateService certificateService, INgDpSenderLimitation limitationService)
            : base(dataAccessCache, certificateService, limitationService)
        {
        }

        public OrgainzationSearchResult SearchForOrganisation(string search, string organisationCvr, int maxResult, string customerAlias)
        {
            // Only the first page is requested, with maxResult as its size. The trimmed search
            // text is escaped, so "Nord Syd" is sent as "Nord%20Syd". Failures are not caught
            // here.
            var path = "/organisations/?search=" + Uri.EscapeDataString(search.Trim()) + "&page=0&size=" + maxResult;
            return JsonConvert.DeserializeObject<OrgainzationSearchResult>(SendGetRequest(path, organisationCvr, customerAlias).Content);
        }

        public Organisation GetContactPoints(string cvr, string organisationCvr, string customerAlias)
        {
            // A failed request and an answer that cannot be read both end in the catch below.
            try
            {
                var response = SendGetRequest("/organisations/" + Uri.EscapeDataString(cvr.Trim()), organisationCvr, customerAlias);
                dynamic organisation = JsonConvert.DeserializeObject(response.Content)!;
                return new Organisation
                {
                    Cvr = (string)organisation.cvrNumber,
                    Name = (string)organisation.name,
                    OrganisationContactPoints = JsonConvert.DeserializeObject<List<OrganisationContactPoint>>(Convert.ToString(organisation.contactPoints)) ?? new List<OrganisationContactPoint>()
                };
            }
            catch (Exception e)
            {
                // No Cvr on the error result, so NgDpOrganisationCache does not keep it and the
                // next lookup asks again.
                return new Organisation { InfoOnError = "NgDP: unable to get the contact points of " + cvr + ": " + e.Message };
            }
        }
    }
}
