/*
 * Serves the customer admin endpoints over an HttpListener: a background thread takes one request
 * at a time and hands it, under a lock on the container, to Answer. Answer authenticates the
 * caller to a customer alias, then routes GET-style requests to Get and POSTs to Save, both of
 * which run work tasks through Run. Save reloads the whole cache through Program.LoadCache after
 * each write, and the shared lock keeps Serve's periodic reload from running at the same moment.
 * Results become JSON bodies, except byte arrays, which are sent raw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Castle.Windsor;
using DorneNia.EnumTypes;
using DorneNia.Types;
using DralaLix;
using DralaLix.WorkTasks;
using IXNEBEXRestCaching;
using Newtonsoft.Json;
using TalriRel.Services.Interfaces;

namespace Backend
{
    /// <summary>
    /// The admin REST API that the configuration client's REST clients (RentaRex/src/SydaFen/Service)
    /// call, on an HttpListener. Every request signs in as a customer (Basic user and password and the
    /// header ApiKey, against the customer's AddInRestApiAdmin* settings in the REST cache) and runs as
    /// that customer's work task; a wrong user, password or key gets 401 with a Basic challenge, a
    /// failing task 400 {"Message": ...}. JSON is Newtonsoft's default (PascalCase, enums as numbers).
    /// Requests are answered one at a time, under the container's lock that the server's cache reload
    /// also takes.
    /// </summary>
    public sealed class AdminRestApi : IDisposable
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IWindsorContainer container;
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// The URL path of the listener prefix, cut off the front of each request path so the route
        /// names in Get and Save are relative.
        /// </summary>
        private readonly string basePath;

        public AdminRestApi(IWindsorContainer container, string url)
        {
            this.container = container;
            url = url.EndsWith("/") ? url : url + "/";
            basePath = new Uri(url).AbsolutePath;
            listener.Prefixes.Add(url);
            listener.Start();
            // The thread is a background thread, so it does not keep the process alive once Serve
            // returns.
            new Thread(Listen) { IsBackground = true, Name = "AdminRestApi" }.Start();
        }

        public void Dispose()
        {
            // Closing makes IsListening false and makes a pending GetContext throw. Listen logs
            // that exception and then leaves its loop.
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    // Locking on the container serialises requests with Serve's reload loop, which
                    // takes the same lock before it checks for and reloads changed data.
                    lock (container)
                    {
                        Answer(context);
                    }
                }
                catch (Exception e)
                {
                    // A caller gone before the answer, or the listener closed.
                    Logger.Warn("Admin REST API: request not answered", e);
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            // With basePath "/", a request for "/admin/forwardrules" gives the path
            // "admin/forwardrules".
            string path = request.Url.AbsolutePath.Substring(basePath.Length);
            int status = 200;
            object result;
            try
            {
                string alias = Authenticate(request);
                if (alias == null)
                {
                    status = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"IXNEBEX admin\"");
                    result = new { Message = "Wrong username, password or ApiKey" };
                }
                else
                {
                    // POST goes to Save. Every other HTTP method, including PUT and DELETE, is
                    // treated as a read by Get.
                    result = request.HttpMethod == "POST" ? Save(path, alias, request) : Get(path, alias);
                    // Save returns null or throws, so a successful POST answers 200 with an empty
                    // body. Only a null from Get means an unknown path and gives 404.
                    if (result == null && request.HttpMethod != "POST")
                    {
                        status = 404;
                        result = new { Message = "Unknown path: " + path };
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($"{request.HttpMethod} {path} failed", e);
                status = 400;
                result = new { Message = e.Message };
            }

            Logger.Info($"{request.HttpMethod} {path}: {status}");
            context.Response.StatusCode = status;
            // A byte array, such as the installer file, is written as it is. A null result gives a
            // zero-length body.
            byte[] body = result as byte[] ?? Encoding.UTF8.GetBytes(result == null ? "" : JsonConvert.SerializeObject(result));
            context.Response.ContentType = result is byte[] ? "application/octet-stream" : "application/json; charset=utf-8";
            // Content length and type must be set before the first write to OutputStream.
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The alias of the customer whose admin username, admin password and admin API key the
        /// request carries; null when any of them is missing or wrong.
        /// </summary>
        private string Authenticate(HttpListenerRequest request)
        {
            string authorization = request.Headers["Authorization"];
            if (authorization == null || !authorization.StartsWith("Basic "))
            {
                return null;
            }

            // Splitting at the first colon only lets the password contain colons. A header that is
            // not valid Base64 throws here, and Answer turns that into 400 rather than 401.
            string[] user = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim())).Split(new[] { ':' }, 2);
            string customerName = RestCache.GetCustomerNameFromAdminUsername(user[0]);
            string password = RestCache.CustomerAdminPassword(customerName);
            // A header with no colon gives a single-element array and is rejected here, as is a
            // customer with no stored admin password.
            if (user.Length < 2 || string.IsNullOrEmpty(password) || password != user[1])
            {
                return null;
            }

            var restCache = container.Resolve<IRestCache>();
            string alias = RestCache.GetCustomerAliasFromName(customerName);
            string apiKey = restCache.GetSystemParamAsString(alias, SystemParameterType.AddInRestApiAdminApiKey);
            // The username is compared ignoring case, while the password and API key must match
            // exactly. An empty stored API key rejects every request for that customer.
            return user[0].Equals(restCache.GetSystemParamAsString(alias, SystemParameterType.AddInRestApiAdminUsername), StringComparison.InvariantCultureIgnoreCase)
                && !string.IsNullOrEmpty(apiKey) && apiKey == request.Headers["ApiKey"] ? alias : null;
        }

        private object Get(string path, string alias)
        {
            var restCache = container.Resolve<IRestCache>();
            switch (path)
            {
                case "admin/version":
                    return SydaFenInfo.Version;
                case "admin/custommailflow":
                    // Run hands back the executed task, and only its result list is serialized.
                    return Run(new GetAllCustomMailFlowWorkTask { Customer = alias }).CustomMailFlowItems;
                case "admin/mailguardwhitelist":
                    return Run(new GetAllMailGuardWhitelistItemWorkTask { Customer = alias }).MailGuardWhitelistItems;
                case "admin/forwardrules":
                    // The rules are returned together with the customer's execution-time limit
                    // setting, read from the REST cache.
                    return new ForwardRulesData
                    {
                        ForwardRuleMaxExecutionTimeInMilliSec = restCache.GetSystemParamAsInt(alias, SystemParameterType.ForwardRuleMaxExecutionTimeInMilliSec),
                        ForwardRules = Run(new GetAllForwardRulesWorkTask { Customer = alias }).ForwardRules
                    };
                case "admin/ngdp/organisations":
                    return Run(new GetAllNgDpOrganisationsWorkTask { Customer = alias }).Organisations;
                case "admin/ngdp/allsecuremailboxes":
                    // The addresses SaveAllNgDpOrganisationsWorkTask accepts for a contact point:
                    // the secure mailboxes not marked SendAs, and the unconfigured mailboxes.
                    return Run(new GetAllMailBoxesWorkTask { Customer = alias }).MailBoxes
                        .Where(m => (m.MailBoxType == MailBoxType.SecuredMailBox || m.MailBoxType == MailBoxType.SecuredDefaultTunnelMailBox) && !m.SendAsMailBox)
                        .Select(m => m.MailAddress)
                        .Concat(Run(new GetAllMailAddressAndInboundAliasesWorkTask { Customer = alias }).MailAddressAndInboundAliases.Select(m => m.MailAddress))
                        .ToList();
                case "admin/customerconfigmsi":
                    // The client's installer beside the server installation.
                    return File.ReadAllBytes(Path.Combine(Program.CallerDirectory ?? "", restCache.GetSystemParamAsString(alias, SystemParameterType.IxnebexUpdateDestinationFolder), SydaFenInfo.MsiFile));
            }

            const string contactPoints = "admin/ngdp/getcontactpointsfromngdp/";
            if (path.StartsWith(contactPoints))
            {
                // Asked as the organisation itself, with its stored sender key.
                string cvr = Uri.UnescapeDataString(path.Substring(contactPoints.Length));
                var organisation = container.Resolve<IOrganisationService>().GetContactPoints(cvr, cvr, alias);
                if (organisation.InfoOnError != null)
                {
                    // Throwing sends the service's error text back as a 400 with {"Message": ...}.
                    throw new Exception(organisation.InfoOnError);
                }

                return organisation.OrganisationContactPoints;
            }

            // A path matched by no case or prefix gives null, which Answer answers with 404.
            return null;
        }

        /// <summary>
        /// Runs the save task of the path with the posted list, then reloads the server's cache.
        /// </summary>
        private object Save(string path, string alias, HttpListenerRequest request)
        {
            // The body is read in full before routing, so an unknown path still consumes it before
            // the exception below.
            string json = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            switch (path)
            {
                case "admin/custommailflow":
                    Run(new SaveAllCustomMailFlowWorkTask { Customer = alias, CustomMailFlowItems = JsonConvert.DeserializeObject<List<CustomMailFlow>>(json) });
                    break;
                case "admin/mailguardwhitelist":
                    Run(new SaveAllMailGuardWhitelistItemWorkTask { Customer = alias, MailGuardWhitelistItems = JsonConvert.DeserializeObject<List<MailGuardWhitelistItem>>(json) });
                    break;
                case "admin/forwardrules":
                    Run(new SaveAllForwardRulesWorkTask { Customer = alias, ForwardRules = JsonConvert.DeserializeObject<List<ForwardRule>>(json) });
                    break;
                case "admin/ngdp/organisations":
                    // The client never posts the organisations' API keys: the stored ones are kept.
                    var stored = Run(new GetAllNgDpOrganisationsWorkTask { Customer = alias }).Organisations;
                    var organisations = JsonConvert.DeserializeObject<List<NgDpOrganisation>>(json);
                    foreach (NgDpOrganisation organisation in organisations)
                    {
                        // Posted organisations are matched to stored ones by Cvr. An organisation
                        // with a new Cvr finds no match and keeps whatever keys it posted.
                        NgDpOrganisation known = stored.FirstOrDefault(o => o.Cvr == organisation.Cvr);
                        // ??= only fills a key that was posted as null. A posted non-null key
                        // replaces the stored one.
                        organisation.SenderSystemApiKey ??= known?.SenderSystemApiKey;
                        organisation.ReceiverSystemApiKey ??= known?.ReceiverSystemApiKey;
                    }

                    Run(new SaveAllNgDpOrganisationsWorkTask { Customer = alias, Organisations = organisations });
                    break;
                default:
                    // This exception reaches Answer's catch and becomes 400 "Unknown path: ...".
                    throw new Exception("Unknown path: " + path);
            }

            // The reload runs inside the lock taken in Listen, so requests that follow already see
            // the saved data.
            Program.LoadCache(container);
            return null;
        }

        private T Run<T>(T task) where T : class
        {
            // The work manager is resolved on every call. Callers read the task's result
            // properties from the returned object.
            return container.Resolve<IWorkManager>().Execute(task);
        }
    }
}
