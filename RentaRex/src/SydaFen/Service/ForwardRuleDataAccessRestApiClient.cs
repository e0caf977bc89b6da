/*
 * Loads and saves all forward rules through the admin/forwardrules endpoint, using the login data
 * and API key held in App. Both calls block on their task. WaitAndHandleBadRequest turns a 400
 * answer into an exception carrying the server's message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using DorneNia.Container;
using DorneNia.Types;
using RentaRex;
using TelleZa;
using Flurl.Http;
using log4net;
using Newtonsoft.Json;

namespace SydaFen.Service
{
    [Service(typeof(IForwardRuleDataAccess))]
    public class ForwardRuleDataAccessRestApiClient : IForwardRuleDataAccess
    {
        private const string apiKeyHeader = "ApiKey";

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Blocks until the rules and their time limit have arrived; a 400 throws with the
        /// server's Message.
        /// </summary>
        public ForwardRulesData GetAllForwardRules()
        {
            // The base URL is trimmed and gets a "/" only when it lacks one, so "base/api" and
            // "base/api/" both give "base/api/admin/forwardrules". AllowHttpStatus lets a 400 come
            // back as a response so its body can be read. Other error statuses still throw from
            // Flurl.
            var responseTask = (App.RestApiUrl.Trim() + (App.RestApiUrl.Trim().EndsWith("/") ? "" : "/") + "admin/forwardrules")
                .WithBasicAuth(App.Username, App.Password)
                .WithHeader(apiKeyHeader, App.ApiKey)
                .WithTimeout(ConfigurationValues.GetTimeout())
                .AllowHttpStatus(HttpStatusCode.BadRequest)
                .GetAsync();

            WaitAndHandleBadRequest(responseTask);

            return responseTask.Result.GetJsonAsync<ForwardRulesData>().Result;
        }

        /// <summary>
        /// Blocks until the POST completes; a 400 throws with the server's Message.
        /// </summary>
        public void SaveAllForwardRules(List<ForwardRule> rules)
        {
            WaitAndHandleBadRequest((App.RestApiUrl.Trim() + (App.RestApiUrl.Trim().EndsWith("/") ? "" : "/") + "admin/forwardrules")
                .WithBasicAuth(App.Username, App.Password)
                .WithHeader(apiKeyHeader, App.ApiKey)
                .WithTimeout(ConfigurationValues.GetTimeout())
                .AllowHttpStatus(HttpStatusCode.BadRequest)
                .PostJsonAsync(rules));
        }

        private static void WaitAndHandleBadRequest(Task<IFlurlResponse> responseTask)
        {
            // Wait wraps a failed request, such as a timeout, in an AggregateException.
            responseTask.Wait();
            if (responseTask.Result.StatusCode == 400)
            {
                var contentTask = responseTask.Result.ResponseMessage.Content.ReadAsStringAsync();
                var content = contentTask.Result;
                var message = JsonConvert.DeserializeObject<BadRequestMessage>(content);
                // When the body deserializes to null or holds no Message, the raw body text
                // becomes the exception message.
                throw new Exception(message?.Message ?? content);
            }
        }
    }
}
