/*
 * Sends GET and POST requests to the NgDP REST API on behalf of a customer. The instance methods
 * first look up the organisation's sender API key and build a client from the customer's client
 * certificate, root URL and network interface address. They then wait until the optional
 * sender-limitation tracker allows sending and execute the call. Finally they feed the response
 * headers back to the tracker and turn any unsuccessful response into an exception. The static
 * SendGetRequest takes all connection details as arguments, skips throttling and the status check,
 * and returns the raw response.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Types;
using SyraVan.Certificates;
using BraraTor;
using DalraRix;
using TalriRel.Services.Interfaces;
using RestSharp;

namespace TalriRel.Services
{
    /// <summary>
    /// Derived classes get the cache and certificate service; the limitation tracker stays private
    /// and is used only by the request methods here.
    /// </summary>
    public abstract class BaseRestRequestSenderService
    {
        protected readonly IDataAccessCache dataAccessCache;
        protected readonly ICertificateService certificateService;
        /// <summary>
        /// May be null, in which case requests are sent without waiting and no limits are updated.
        /// </summary>
        private readonly INgDpSenderLimitation senderLimitation;

        public BaseRestRequestSenderService(IDataAccessCache dataAccessCache, ICertificateService certificateService, INgDpSenderLimitation senderLimitation)
        {
            this.dataAccessCache = dataAccessCache;
            this.certificateService = certificateService;
            this.senderLimitation = senderLimitation;
        }

        /// <summary>
        /// Trailing slashes are trimmed from rootUrl before the client is built, and a null rootUrl
        /// passes through as null.
        /// </summary>
        public static async Task<RestResponse> SendGetRequest(string urlpart, string apiKey, X509Certificate2 cert, string rootUrl, string networkIpAddress)
        {
            var restClient = CreateRestClient(rootUrl?.TrimEnd('/'), cert, networkIpAddress);
            var restRequest = new RestRequest(new Uri(urlpart, UriKind.Relative));
            restRequest.AddHeader("Accept", "application/json");
            AddApiKey(apiKey, restRequest);
            var restResponse = await restClient.ExecuteGetAsync(restRequest);
            return restResponse;
        }

        private static void AddApiKey(string apiKey, RestRequest restRequest)
        {
            // encode: false keeps RestSharp from altering the key, which must already be Base64
            // for Basic auth.
            restRequest.AddParameter("Authorization", "Basic " + apiKey, ParameterType.HttpHeader, encode: false);
        }

        public virtual RestResponse SendGetRequest(string urlpart, string cvr, string customerAlias)
        {
            string apiKey = dataAccessCache.GetNgDpOrganisation(cvr, customerAlias)?.SenderSystemApiKey;
            if (apiKey == null)
            {
                throw new Exception("Missing SenderSystemApiKey for " + cvr);
            }
            var restClient = ConnectToRestApi(customerAlias);
            var restRequest = new RestRequest(new Uri(urlpart, UriKind.Relative));
            restRequest.AddHeader("Accept", "application/json");
            AddApiKey(apiKey, restRequest);
            // The wait comes after the client and request are built, so only the network call
            // itself is gated by the tracker.
            WaitForReadyToSend(customerAlias);
            var restResponse = restClient.ExecuteGet(restRequest);
            // Limits are updated before the status check so that headers from failed responses
            // still reach the tracker.
            senderLimitation?.UpdateLimits(restResponse.Headers, customerAlias);
            if (!restResponse.IsSuccessful)
            {
                // RestSharp's status code, error message and any transport exception are wrapped
                // into one exception for the caller.
                throw new Exception($"StatusCode {restResponse.StatusCode}, ResultMsg: {restResponse.ErrorMessage}", restResponse.ErrorException);
            }
            return restResponse;
        }

        public virtual RestResponse SendPostRequest(string xmlMessage, string urlpart, string cvr, string customerAlias)
        {
            string apiKey = dataAccessCache.GetNgDpOrganisation(cvr, customerAlias)?.SenderSystemApiKey;
            if (apiKey == null)
            {
                throw new Exception("Missing SenderSystemApiKey for " + cvr);
            }
            var restClient = ConnectToRestApi(customerAlias);
            var restRequest = new RestRequest(new Uri(urlpart, UriKind.Relative), Method.Post);
            restRequest.AddBody(xmlMessage, ContentType.Xml);
            AddApiKey(apiKey, restRequest);
            WaitForReadyToSend(customerAlias);
            var restResponse = restClient.ExecutePost(restRequest);
            senderLimitation?.UpdateLimits(restResponse.Headers, customerAlias);
            if (!restResponse.IsSuccessful)
            {
                throw new Exception($"StatusCode {restResponse.StatusCode}, ResultMsg: {restResponse.ErrorMessage}", restResponse.ErrorException);
            }
            return restResponse;
        }

        /// <summary>
        /// Polls the tracker once a second and returns at once if it is already ready. The elapsed
        /// time is checked before each sleep. With a maximum of 30, the loop gives up on the first
        /// check after more than 30 seconds have passed, which can be close to 31 seconds after it
        /// started.
        /// </summary>
        private void WaitForReadyToSend(string customerAlias)
        {
            if (senderLimitation == null)
            {
                return;
            }
            var waitForReadyToSendMaxSec = dataAccessCache.GetSystemParameterAsInt(SystemParameterType.NgDpMaxLimitationHeaderWaitTimeInSeconds, customerAlias);
            var started = Time.Now();
            while (!senderLimitation.ReadyToSend(customerAlias))
            {
                if (Time.Now()
                        .Subtract(started).TotalSeconds > waitForReadyToSendMaxSec)
                {
                    throw new Exception($"Max wait time (NgDpMaxLimitationHeaderWaitTimeInSeconds={waitForReadyToSendMaxSec} sec) for NgDP system to be ready for receiving data exceeded (we will not wait any longer)");
                }
                System.Threading.Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// All connection settings are resolved per customer alias on every call, so each request
        /// gets a newly created client.
        /// </summary>
        private RestClient ConnectToRestApi(string customerAlias)
        {
            String ngdpClientCertThumbprint = dataAccessCache.GetSystemParameter(SystemParameterType.NgDpSenderClientCertThumbprint, customerAlias);
            string rootApiUrl = dataAccessCache.GetSystemParameter(SystemParameterType.NgDpRootUrl, customerAlias)?.TrimEnd('/');
            X509Certificate2 cert = certificateService.FindX509Certificate(ngdpClientCertThumbprint, true);
            var networkInterfaceIpAddress = dataAccessCache.GetCustomerNetworkInterfaceIpAddress(customerAlias)?.Trim();
            return CreateRestClient(rootApiUrl, cert, networkInterfaceIpAddress);
        }

        private static RestClient CreateRestClient(string url, X509Certificate2 cert, string networkIpAddress)
        {
            return RestSharpHelper.Create(url, cert, networkIpAddress: networkIpAddress);
        }
    }
}
