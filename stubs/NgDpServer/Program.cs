// Stand-in for the NgDP (Digital Post) REST API that TalriRel calls under the system parameter
// NgDpRootUrl (e.g. http://127.0.0.1:5380/apis/v1/). It takes MeMo posts and business receipts, keeps
// them (in memory and in a store folder), and answers contacts, organisations with their contact
// points and events from its seed file and from what it was sent. Every request needs
// "Authorization: Basic <api key>" with a key of the seed, and is rate limited per key; the answers
// carry the X-RateLimit-* headers that NgDpSenderLimitation reads.
//
// dotnet run --project stubs/NgDpServer -- [--port 5380] [--seed <seed.json>] [--store <folder>]
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace NgDpServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string port = Arg(args, "--port", "5380");
            string seedFile = Arg(args, "--seed", Path.Combine(AppContext.BaseDirectory, "seed.json"));
            string storeFolder = Arg(args, "--store", Path.Combine(Directory.GetCurrentDirectory(), "ngdp-store"));
            var store = new NgDpStore(seedFile, storeFolder);

            var app = WebApplication.CreateBuilder().Build();
            app.Urls.Add("http://127.0.0.1:" + port);
            var api = app.MapGroup("/apis/v1");

            // Authentication and rate limiting for every endpoint; the organisation (CVR) of the key
            // is handed on in HttpContext.Items.
            api.AddEndpointFilter(async (context, next) =>
            {
                var http = context.HttpContext;
                string authorization = http.Request.Headers.Authorization.ToString();
                string apiKey = authorization.StartsWith("Basic ") ? authorization.Substring(6).Trim() : null;
                string cvr = store.OrganisationOfKey(apiKey);
                if (cvr == null)
                {
                    return Results.Unauthorized();
                }
                if (!store.TakeToken(apiKey, http.Response.Headers))
                {
                    return Results.StatusCode(StatusCodes.Status429TooManyRequests);
                }
                http.Items["cvr"] = cvr;
                return await next(context);
            });

            // HttpRequest rather than HttpContext: an async lambda over HttpContext alone would be taken
            // as a RequestDelegate, whose result is dropped and which runs no endpoint filter.
            api.MapPost("/memos/", async (HttpRequest request) =>
                store.AddMemo((string)request.HttpContext.Items["cvr"], request.Query["memo-message-uuid"], await ReadBody(request)));
            api.MapPost("/memos/{uuid}/receipt", async (HttpRequest request, string uuid) =>
                store.AddReceipt((string)request.HttpContext.Items["cvr"], uuid, await ReadBody(request)));
            api.MapGet("/contacts/", (HttpContext http) =>
                store.Contacts(http.Request.Query["cprNumber"], http.Request.Query["cvrNumber"]));
            api.MapGet("/organisations/", (HttpContext http) =>
                store.SearchOrganisations(http.Request.Query["search"], Int(http.Request.Query["page"], 0), Int(http.Request.Query["size"], 20)));
            api.MapGet("/organisations/{cvr}", (string cvr) => store.Organisation(cvr));
            api.MapGet("/events/", (HttpContext http) =>
                store.Events((string)http.Items["cvr"], http.Request.Query["type"], http.Request.Query["dateFrom"], http.Request.Query["dateTo"],
                    http.Request.Query["metaProperties.messageUUID"], Int(http.Request.Query["page"], 0), Int(http.Request.Query["size"], 100)));

            Console.WriteLine($"NgDP stand-in: NgDpRootUrl = http://127.0.0.1:{port}/apis/v1/ seed = {seedFile} store = {storeFolder}");
            app.Run();
        }

        private static async Task<string> ReadBody(HttpRequest request)
        {
            using (var reader = new StreamReader(request.Body))
            {
                return await reader.ReadToEndAsync();
            }
        }

        private static string Arg(string[] args, string name, string defaultValue)
        {
            int index = Array.IndexOf(args, name);
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : defaultValue;
        }

        private static int Int(string value, int defaultValue)
        {
            return int.TryParse(value, out var result) ? result : defaultValue;
        }
    }
}
