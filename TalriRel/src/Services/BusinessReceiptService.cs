/*
 * Posts a business receipt for a received MeMo to NgDP. The receipt is first written to the
 * content log. Then the organisation's receiver API key, the sender client certificate thumbprint
 * and the root URL are read for the customer. Missing settings, or a certificate that cannot be
 * found, throw before any request is made. The POST itself runs under a Polly retry policy, and
 * its response is returned without a success check.
 */
using System;
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Types;
using SyraVan.Certificates;
using BraraTor;
using DalraRix;
using TalriRel.Services.Interfaces;
using Newtonsoft.Json;
using Polly;
using RestSharp;

namespace TalriRel.Services
{
    [Service(typeof(IBusinessReceiptService))]
    public class BusinessReceiptService : IBusinessReceiptService
    {
        private readonly IDataAccessCache dataAccessCache;
        private readonly ICertificateService certificateService;
        private readonly INgDpContentLogger contentLogger;
        /// <summary>
        /// Formatted with the memo UUID, so "abc" becomes "/memos/abc/receipt", resolved against
        /// the root URL.
        /// </summary>
        private readonly string UrlPart = "/memos/{0}/receipt";

        public BusinessReceiptService(IDataAccessCache dataAccessCache, ICertificateService certificateService, INgDpContentLogger contentLogger)
        {
            this.dataAccessCache = dataAccessCache;
            this.certificateService = certificateService;
            this.contentLogger = contentLogger;
        }

        public RestResponse SendRestBusinessReceiptToNgDP(Receipt receipt, string memoUuid, string cvr, string customerAlias)
        {
            // Logging happens before validation, so the receipt is recorded even when sending
            // fails on configuration.
            contentLogger.LogContent($"IxnebexToNgDp-MeMoReceivedReceipt.{memoUuid}", JsonConvert.SerializeObject(receipt, Formatting.Indented), customerAlias, "json");
            // Receipts authenticate with the receiver key, whereas BaseRestRequestSenderService
            // uses the sender key.
            string apiKey = dataAccessCache.GetNgDpOrganisation(cvr, customerAlias).ReceiverSystemApiKey;
            string ngDpSenderClientCertThumbprint = dataAccessCache.GetSystemParameter(SystemParameterType.NgDpSenderClientCertThumbprint, customerAlias);
            string rootApiUrl = dataAccessCache.GetSystemParameter(SystemParameterType.NgDpRootUrl, customerAlias)?.TrimEnd('/');

            if (string.IsNullOrWhiteSpace(apiKey) || string.IsNullOrWhiteSpace(ngDpSenderClientCertThumbprint) || string.IsNullOrWhiteSpace(rootApiUrl))
            {
                throw new Exception("ReceiverSystemApiKey, NgDpSenderClientCertThumbprint and NgDpRootUrl must be specified");
            }

            var networkInterfaceIpAddress = dataAccessCache.GetCustomerNetworkInterfaceIpAddress(customerAlias)?.Trim();
            var cert = certificateService.FindX509Certificate(ngDpSenderClientCertThumbprint, true);
            if (cert == null)
            {
                throw new Exception($"Unable to locate NgDpSenderClientCertThumbprint with thumbprint {ngDpSenderClientCertThumbprint}");
            }

            var client = CreateRestClient(rootApiUrl, cert, networkInterfaceIpAddress);
            // Any exception triggers one retry after 100 ms; if the second attempt also throws,
            // the exception reaches the caller.
            var policy = Policy.Handle<Exception>().WaitAndRetry(new[] { TimeSpan.FromMilliseconds(100) });

            return policy.Execute(() =>
            {
                // The request is rebuilt inside the lambda, so each attempt sends a new request
                // with the same body and authorization header.
                var restRequest = new RestRequest(new Uri(string.Format(UrlPart, memoUuid), UriKind.Relative), Method.Post);
                restRequest.AddBody(JsonConvert.SerializeObject(receipt), ContentType.Json);
                AddApiKey(apiKey, restRequest);

                return client.ExecutePost(restRequest);
            });
        }

        private static RestClient CreateRestClient(string url, System.Security.Cryptography.X509Certificates.X509Certificate2 cert, string networkIpAddress)
        {
            return RestSharpHelper.Create(url, cert, networkIpAddress: networkIpAddress);
        }

        private static void AddApiKey(string apiKey, RestRequest restRequest)
        {
            restRequest.AddParameter("Authorization", "Basic " + apiKey, ParameterType.HttpHeader, encode: false);
        }
    }
}
