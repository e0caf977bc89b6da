/*
 * Fetches and saves NgDp organisations and their contact points through the admin REST API,
 * converting between service models and view DTOs. Every request carries basic-auth credentials,
 * an API key header and the configured timeout, and calls that allow a 400 reply pass through
 * WaitAndHandleBadRequest, which turns it into an exception. The mailbox address list from
 * GetAllSecureMailboxAddresses is handed to each ContactPointDto built here, and contact points
 * are ordered with the organisation's own entry first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using DorneNia.Container;
using DorneNia.Types;
using RentaRex;
using RentaRex.Services;
using RentaRex.ViewModel.Dto;
using TalriRel.Models;
using Flurl.Http;
using log4net;
using Newtonsoft.Json;

namespace SydaFen.Service
{
    [Service(typeof(INgDpDataAccess))]
    public class NgDpDataAccessAddInRestApiClient : INgDpDataAccess
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        private const string apiKeyHeader = "ApiKey";
        
        /// <summary>
        /// Returns the request task directly, so a failing status surfaces only when the caller
        /// awaits it.
        /// </summary>
        public Task<List<string>> GetAllSecureMailboxAddresses()
        {
            return (App.RestApiUrl.Trim() + (App.RestApiUrl.Trim().EndsWith("/") ? "" : "/") + "admin/ngdp/allsecuremailboxes")
                .WithBasicAuth(App.Username, App.Password)
                .WithHeader(apiKeyHeader, App.ApiKey)
                .WithTimeout(ConfigurationValues.GetTimeout())
                .GetJsonAsync<List<string>>();
        }

        /// <summary>
        /// Private customer organisation never get this far
        /// </summary>
        /// <param name="selectedOrganisation"></param>
        /// <param name="secureMailboxAddresses"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public Task UpdateContactPointsFromNgDp(NgDpOrganisationDto selectedOrganisation, List<string> secureMailboxAddresses)
        {
            // This check runs before any request, so the exception comes from the call itself, not
            // from the returned task.
            if (selectedOrganisation.IsPrivateCompany)
            {
                throw new Exception("method should not be called with private Organisation");
            }

            // The organisation's Cvr is the last path segment; the returned task is the
            // continuation, which completes only after ContactPoints has been replaced.
            return (App.RestApiUrl.Trim() + (App.RestApiUrl.Trim().EndsWith("/") ? "" : "/") + "admin/ngdp/getcontactpointsfromngdp/" + selectedOrganisation.Cvr)
                .WithBasicAuth(App.Username, App.Password)
                .WithHeader(apiKeyHeader, App.ApiKey)
                .WithTimeout(ConfigurationValues.GetTimeout())
                .AllowHttpStatus(HttpStatusCode.BadRequest)
                .GetAsync()
                .ContinueWith(t =>
                {
                    // The request has already finished here, so this only rethrows its failure or
                    // converts a 400; either one faults the returned task.
                    WaitAndHandleBadRequest(t);
                    var responseContactGroups = t.Result.GetJsonAsync<List<OrganisationContactPoint>>().Result;

                    // make sure company has contactgroup itself always
                    var orgList = selectedOrganisation.ContactPoints;
                    // The list is rebuilt from the reply, so stored contact points whose ids the
                    // reply lacks are dropped.
                    var newList = new List<ContactPointDto>();

                    // The organisation itself is always present as a contact point, keyed by its
                    // Cvr and inactive in IXNEBEX until a stored entry says otherwise.
                    var orgCp = new ContactPointDto(secureMailboxAddresses)
                    {
                        Name           = selectedOrganisation.Name,
                        ContactPointId = selectedOrganisation.Cvr,
                        Active         = true,
                        IsVisible      = true,
                        ActiveInIxnebex    = false,
                    };
                    newList!.Add(orgCp);

                    // A missing Active or Visible value counts as true and contact groups are
                    // copied with their parent chains; a null reply leaves only the organisation
                    // entry.
                    var cpList = responseContactGroups?
                        .Select(c => new ContactPointDto(secureMailboxAddresses)
                        {
                            Name           = c.Name,
                            ContactPointId = c.Id.ToString(),
                            Active         = c.Active ?? true,
                            IsVisible      = c.Visible ?? true,
                            ActiveInIxnebex    = false,
                            ContactGroups  = MapContactGroups(c.ContactGroups),
                        });
                    
                    if (cpList != null)
                    {
                        newList.AddRange(cpList);
                    }

                    // From a stored entry with the same id, compared case-insensitively, only the
                    // mailbox address and IXNEBEX flag are carried over.
                    if (orgList != null)
                    {
                        foreach (ContactPointDto cp in newList)
                        {
                            var match = orgList.FirstOrDefault(c => c.ContactPointId.Equals(cp.ContactPointId, StringComparison.InvariantCultureIgnoreCase));
                            if (match != null)
                            {
                                cp.SecureMailBoxMailAddress = match.SecureMailBoxMailAddress;
                                cp.ActiveInIxnebex = match.ActiveInIxnebex;
                            }
                        }
                    }

                    // With Cvr "123" and points "Beta" and "Alpha", keys "1", "2Beta", "2Alpha"
                    // give the order organisation, Alpha, Beta.
                    selectedOrganisation.ContactPoints = newList.OrderBy(c => c.ContactPointId == selectedOrganisation.Cvr ? "1" : ("2" + c.Name)).ToList();
                });
        }

        /// <summary>
        /// Blocks on the request and returns an already completed task, so failures are thrown from
        /// the call itself.
        /// </summary>
        public Task<List<NgDpOrganisationDto>> GetNgDpOrganisations(List<string> secureMailboxAddresses )
        {
            var responseTask = (App.RestApiUrl.Trim() + (App.RestApiUrl.Trim().EndsWith("/") ? "" : "/") + "admin/ngdp/organisations")
                .WithBasicAuth(App.Username, App.Password)
                .WithHeader(apiKeyHeader, App.ApiKey)
                .WithTimeout(ConfigurationValues.GetTimeout())
                .AllowHttpStatus(HttpStatusCode.BadRequest)
                .GetAsync();
            
            WaitAndHandleBadRequest(responseTask);
            
            var responseOrgs = responseTask.Result.GetJsonAsync<List<NgDpOrganisation>>().Result;

            // Organisation DTOs get null instead of the mailbox list; contact points are copied
            // field by field, ordered organisation first, and stay null when the server sends
            // none.
            var newOrgList = responseOrgs
                .Select(o => new NgDpOrganisationDto(null)
                {
                    Cvr             = o.Cvr,
                    Name            = o.Name,
                    ForcedLabelAsSender = o.ForcedLabelAsSender,
                    IsPrivateCompany = o.IsPrivate,
                    ReceiverSystemApiKey = o.ReceiverSystemApiKey,
                    SenderSystemApiKey = o.SenderSystemApiKey,
                    ContactPoints   = o.ContactPoints?.Select(
                                                        c => new ContactPointDto(secureMailboxAddresses) 
                                                                 { ContactPointId = c.ContactPointId, Name = c.Name, Active = c.Active, IsVisible = c.IsVisible, SecureMailBoxMailAddress = c.SecureMailBoxMailAddress, ActiveInIxnebex = c.ActiveInIxnebex, ContactGroups = c.ContactGroups })
                                                    .OrderBy(c          => c.ContactPointId == o.Cvr ? "1" : ("2" + c.Name))
                                                    .ToList(),
                })
                .ToList();

            return Task.FromResult(newOrgList);
        }

        public Task SaveNgDpOrganisations(List<NgDpOrganisationDto> organisations)
        {
            // The projection is lazy and runs when the request body is serialized; a null contact
            // point list stays null.
            var newOrgs = organisations.Select(o => new NgDpOrganisation()
            {
                Cvr = o.Cvr,
                Name = o.Name,
                ForcedLabelAsSender = o.ForcedLabelAsSender,
                IsPrivate = o.IsPrivateCompany,
                ContactPoints = o.ContactPoints?
                                    .Select(c => new ContactPoint()
                                        { SecureMailBoxMailAddress = c.SecureMailBoxMailAddress, Name = c.Name, Active = c.Active, IsVisible = c.IsVisible, ActiveInIxnebex = c.ActiveInIxnebex, ContactPointId = c.ContactPointId, ContactGroups = c.ContactGroups })
                                    .ToList(),
            });

            // Unlike GetNgDpOrganisations, errors here arrive through the returned task, which the
            // continuation faults.
            return (App.RestApiUrl.Trim() + (App.RestApiUrl.Trim().EndsWith("/") ? "" : "/") + "admin/ngdp/organisations")
                .WithBasicAuth(App.Username, App.Password)
                .WithHeader(apiKeyHeader, App.ApiKey)
                .WithTimeout(ConfigurationValues.GetTimeout())
                .AllowHttpStatus(HttpStatusCode.BadRequest)
                .PostJsonAsync(newOrgs)
                .ContinueWith(t =>
                {
                    WaitAndHandleBadRequest(t);
                });
        }


        /// <summary>
        /// Waits for the response, then throws on a 400 using the body's Message field or the whole
        /// body; any other status reaching this check returns normally.
        /// </summary>
        private static void WaitAndHandleBadRequest(Task<IFlurlResponse> responseTask)
        {
            responseTask.Wait();
            if (responseTask.Result.StatusCode == 400)
            {
                var contentTask = responseTask.Result.ResponseMessage.Content.ReadAsStringAsync();
                var content = contentTask.Result;
                var message = JsonConvert.DeserializeObject<BadRequestMessage>(content);
                throw new Exception(message?.Message ?? content);
            }
        }
        
        /// <summary>
        /// Fixed to false for this REST client.
        /// </summary>
        public bool SupportsGeneralNgDpConfiguration()
        {
            return false;
        }
        
        /// <summary>
        /// Copies each group's name and visibility into new objects; null input yields an empty
        /// list.
        /// </summary>
        private List<ContactGroup> MapContactGroups(List<OrganisationContactGroup> groups)
        {
            var list = new List<ContactGroup>();
            if (groups == null)
            {
                return list;
            }

            foreach (OrganisationContactGroup og in groups)
            {
                var e = new ContactGroup() { Name = og.Name, Visible = og.Visible };
                var p = og.Parent;
                var ie = e;
                // Copies the parent chain step by step: C under B under A becomes C, B, A, and
                // groups sharing a parent each get their own copy.
                while (p != null)
                {
                    ie.Parent = new ContactGroup() { Name = p.Name, Visible = p.Visible };
                    ie = ie.Parent;
                    p = p.Parent;
                }
                list.Add(e);
            }
            return list;
        }
    }
}
