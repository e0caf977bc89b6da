/*
 * Reads and writes custom mail flow items through the admin REST API. Each request joins the
 * configured base address to a relative path and carries basic-auth credentials, an API key header
 * and the configured timeout. Reads hand back the request task, while saves block until the reply
 * arrives and turn a 400 into an exception.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using DorneNia.Container;
using DorneNia.Types;
using RentaRex;
using RentaRex.Services;
using Flurl.Http;
using log4net;
using Newtonsoft.Json;

namespace SydaFen.Service
{
    [Service(typeof(ICustomMailFlowDataAccess))]
    public class CustomMailFlowDataAccessRestApiClient : ICustomMailFlowDataAccess
    {
        private const string apiKeyHeader = "ApiKey";

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Task<List<CustomMailFlow>> GetCustomMailFlowItems()
        {
            // A slash is inserted only when the trimmed base lacks one, so bases ending in "api"
            // or "api/" both give "api/admin/custommailflow".
            return (App.RestApiUrl.Trim() + (App.RestApiUrl.Trim().EndsWith("/") ? "" : "/") + "admin/custommailflow")
                .WithBasicAuth(App.Username, App.Password)
                .WithHeader(apiKeyHeader, App.ApiKey)
                .WithTimeout(ConfigurationValues.GetTimeout())
                .GetJsonAsync<List<CustomMailFlow>>()
                ;
        }

        public Task SaveCustomMailFlowItems(List<DorneNia.Types.CustomMailFlow> items)
        {
            WaitAndHandleBadRequest((App.RestApiUrl.Trim() + (App.RestApiUrl.Trim().EndsWith("/") ? "" : "/") + "admin/custommailflow")
                .WithBasicAuth(App.Username, App.Password)
                .WithHeader(apiKeyHeader, App.ApiKey)
                .WithTimeout(ConfigurationValues.GetTimeout())
                .AllowHttpStatus(HttpStatusCode.BadRequest)
                .PostJsonAsync(items));

            // The post has already finished or thrown by here, so the returned task is always
            // complete.
            return Task.CompletedTask;
        }

        private static void WaitAndHandleBadRequest(Task<IFlurlResponse> responseTask)
        {
            responseTask.Wait();
            // A 400 reply is let through so its body can be read; the exception text is the body's
            // Message value, or the raw body when it has none.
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
