/*
 * Loads and stores the MailGuard whitelist through the admin REST API, sending the same basic-auth
 * credentials, ApiKey header and configured timeout on every call. The load returns the pending
 * request task, and the save waits for its post to finish and raises an exception on a 400 reply.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using DorneNia.Container;
using RentaRex;
using RentaRex.Services;
using RentaRex.ViewModel.Dto;
using Flurl.Http;
using log4net;
using Newtonsoft.Json;

namespace SydaFen.Service
{
    [Service(typeof(IMailGuardWhitelistDataAccess))]
    public class MailGuardWhitelistDataAccessRestApiClient : IMailGuardWhitelistDataAccess
    {
        private const string apiKeyHeader = "ApiKey";

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Task<List<MailGuardWhitelistItemDto>> GetMailGuardWhitelistItems()
        {
            // Flurl faults this task on a non-success status, so errors appear only when the
            // caller awaits it.
            return (App.RestApiUrl.Trim() + (App.RestApiUrl.Trim().EndsWith("/") ? "" : "/") + "admin/mailguardwhitelist")
                .WithBasicAuth(App.Username, App.Password)
                .WithHeader(apiKeyHeader, App.ApiKey)
                .WithTimeout(ConfigurationValues.GetTimeout())
                .GetJsonAsync<List<MailGuardWhitelistItemDto>>()
                ;
        }

        public Task SaveMailGuardWhitelistItems(List<MailGuardWhitelistItemDto> items)
        {
            WaitAndHandleBadRequest((App.RestApiUrl.Trim() + (App.RestApiUrl.Trim().EndsWith("/") ? "" : "/") + "admin/mailguardwhitelist")
                .WithBasicAuth(App.Username, App.Password)
                .WithHeader(apiKeyHeader, App.ApiKey)
                .WithTimeout(ConfigurationValues.GetTimeout())
                .AllowHttpStatus(HttpStatusCode.BadRequest)
                .PostJsonAsync(items));

            // The save has run synchronously above, so failures are thrown from the call itself
            // rather than through this task.
            return Task.CompletedTask;
        }

        private static void WaitAndHandleBadRequest(Task<IFlurlResponse> responseTask)
        {
            responseTask.Wait();
            // Only 400 is allowed by the request; the thrown text prefers the reply's Message
            // field and falls back to the whole body.
            if (responseTask.Result.StatusCode == 400)
            {
                var contentTask = responseTask.Result.ResponseMessage.Content.ReadAsStringAsync();
                var content = contentTask.Result;
                var message = JsonConvert.DeserializeObject<BadRequestMessage>(content);
                throw new Exception(message?.Message ?? content);
            }
        }
    }
}
