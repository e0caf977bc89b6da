/*
 * Fetches event records through the inherited GET helper. One method returns the raw response body
 * for a single message id. The other collects legally-notified events in a time window by walking
 * result pages of 100. Each page's JSON is read dynamically, and HandleEvent turns each item that
 * carries a message id into an NgDpEvent. Exceptions raised while building that list are rethrown
 * with the organisation value and the last response body attached.
 */
using System;
using System.Collections.Generic;
using DorneNia.Container;
using SyraVan.Certificates;
using BraraTor;
using TalriRel.Services.Interfaces;
using Newtonsoft.Json;
using RestSharp;

namespace TalriRel.Services
{
    [Service(typeof(IEventSenderService))]
    public class EventSenderService : BaseRestRequestSenderService, IEventSenderService
    {
        public EventSenderService(IDataAccessCache dataAccessCache, ICertificateService certificateService,
            INgDpSenderLimitation limitationService) :
            base(dataAccessCache, certificateService, limitationService)
        {
        }

        /// <summary>
        /// Returns the body unparsed, so callers receive the JSON text exactly as the service sent
        /// it.
        /// </summary>
        public string GetEvent(string messageUuid, string organisationCvr, string customerAlias)
        {
            string url = "/events/?metaProperties.messageUUID=" + messageUuid;
            RestResponse response = SendGetRequest(url, organisationCvr, customerAlias);
            return response.Content;
        }

        public List<NgDpEvent> GetLegalNotificationEvents(DateTime from, DateTime to, string organisationCvr,
            string customerAlias)
        {
            var result = new List<NgDpEvent>();
            // The format writes a literal Z and does not convert from or to to UTC, so callers
            // must pass times already meant as UTC.
            var url = FormattableString.Invariant($"/events/?type=LEGALLY_NOTIFIED&dateFrom={from:yyyy-MM-ddTHH:mm:ss.fffZ}&dateTo={to:yyyy-MM-ddTHH:mm:ss.fffZ}") +
                      $"&page=0&size=100";
            var response = SendGetRequest(url, organisationCvr, customerAlias).Content;
            try
            {
                dynamic jobject = JsonConvert.DeserializeObject(response);
                // An empty result ends the call before the paging fields are read, returning an
                // empty list.
                if ((int)jobject.totalElements == 0)
                    return result;
                var currentPage = (int)jobject.currentPage;
                var totalPages = (int)jobject.totalPages;
                var events = jobject.events;

                foreach (var eventItem in events)
                {
                    HandleEvent(eventItem, result);
                }

                // Later pages are fetched one request each; with currentPage 0 and totalPages 3,
                // pages 1 and 2 follow the first response.
                for (var i = currentPage + 1; i < totalPages; i++)
                {
                    url =
                        FormattableString.Invariant($"/events/?type=LEGALLY_NOTIFIED&dateFrom={from:yyyy-MM-ddTHH:mm:ss.fffZ}&dateTo={to:yyyy-MM-ddTHH:mm:ss.fffZ}") +
                        $"&page={i}&size=100";
                    response = SendGetRequest(url, organisationCvr, customerAlias).Content;
                    jobject = JsonConvert.DeserializeObject(response);
                    foreach (var eventItem in jobject.events)
                    {
                        if (((Guid?) eventItem.metaProperties.messageUUID).HasValue)
                        {
                            HandleEvent(eventItem, result);
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                // The message carries the body of the most recently fetched page, which may not be
                // the first one.
                throw new Exception(
                    "Unexpected error retrieving legal notification for cvr " + organisationCvr + ": "
                    + response, ex);
            }
        }

        private static void HandleEvent(dynamic eventItem, List<NgDpEvent> result)
        {
            // Items whose metaProperties lack a messageUUID give null here and are left out of the
            // result.
            Guid? messageUuid = eventItem.metaProperties.messageUUID;
            if (messageUuid.HasValue)
            {
                // FullEvent keeps the whole item's JSON text next to the extracted fields.
                result.Add(new NgDpEvent()
                {
                    EventTime = eventItem.eventTime,
                    Recipient = eventItem.metaProperties.recipient,
                    Title = eventItem.metaProperties.title,
                    MessageUuid = messageUuid.Value,
                    FullEvent = eventItem.ToString()
                });
            }
        }
    }
}
