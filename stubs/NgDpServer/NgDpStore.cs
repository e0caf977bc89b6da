// Stand-in for the NgDP (Digital Post) REST API: what the stand-in holds. The seed file gives the API
// keys, the rate limit, contacts, organisations with their contact points and earlier events; MeMos,
// receipts and the events they make are kept in memory and in the store folder (memos/<uuid>.xml,
// receipts/*.json, events/<id>.json), which is read back at start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using MessageHeader = Dk.Digst.Digital.Post.Memolib.Model.MessageHeader;
using Dk.Digst.Digital.Post.Memolib.Parser;
using Dk.Digst.Digital.Post.Memolib.Util;
using Dk.Digst.Digital.Post.Memolib.Visitor;
using Microsoft.AspNetCore.Http;

namespace NgDpServer
{
    public class NgDpStore
    {
        /// <summary>Danish letters stay readable in the answers and the stored files.</summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private readonly object lockObject = new object();
        private readonly string storeFolder;
        private readonly Dictionary<string, string> organisationOfKey = new Dictionary<string, string>();
        private readonly List<JsonObject> contacts;
        private readonly List<JsonObject> organisations;
        private readonly List<JsonObject> events;
        private readonly Dictionary<string, string> memos = new Dictionary<string, string>();
        private readonly List<JsonObject> receipts = new List<JsonObject>();
        private readonly int burstCapacity;
        private readonly int replenishRate;
        private readonly int requestedTokens;
        private readonly Dictionary<string, (double tokens, DateTime at)> buckets = new Dictionary<string, (double tokens, DateTime at)>();

        public NgDpStore(string seedFile, string storeFolder)
        {
            var seed = JsonNode.Parse(File.ReadAllText(seedFile)).AsObject();
            foreach (var key in seed["apiKeys"].AsObject())
            {
                organisationOfKey[key.Key] = (string)key.Value;
            }
            var rateLimit = seed["rateLimit"];
            burstCapacity = (int)rateLimit["burstCapacity"];
            replenishRate = (int)rateLimit["replenishRate"];
            requestedTokens = (int)rateLimit["requestedTokens"];
            contacts = seed["contacts"].AsArray().Select(c => c.AsObject()).ToList();
            organisations = seed["organisations"].AsArray().Select(o => o.AsObject()).ToList();
            events = seed["events"].AsArray().Select(e => e.AsObject()).ToList();

            this.storeFolder = storeFolder;
            foreach (var folder in new[] { "memos", "receipts", "events" })
            {
                Directory.CreateDirectory(Path.Combine(storeFolder, folder));
            }
            foreach (var file in Directory.GetFiles(Path.Combine(storeFolder, "memos"), "*.xml"))
            {
                memos[Path.GetFileNameWithoutExtension(file)] = File.ReadAllText(file);
            }
            receipts.AddRange(Directory.GetFiles(Path.Combine(storeFolder, "receipts"), "*.json").OrderBy(f => f).Select(f => JsonNode.Parse(File.ReadAllText(f)).AsObject()));
            events.AddRange(Directory.GetFiles(Path.Combine(storeFolder, "events"), "*.json").Select(f => JsonNode.Parse(File.ReadAllText(f)).AsObject()));
        }

        /// <summary>The CVR of the organisation whose system the key belongs to; null for an unknown key.</summary>
        public string OrganisationOfKey(string apiKey)
        {
            return apiKey != null && organisationOfKey.TryGetValue(apiKey, out var cvr) ? cvr : null;
        }

        /// <summary>
        /// Token bucket per key: burstCapacity tokens, replenishRate tokens back per second, each
        /// request takes requestedTokens. Sets the X-RateLimit-* headers; false when too few tokens are left.
        /// </summary>
        public bool TakeToken(string apiKey, IHeaderDictionary headers)
        {
            lock (lockObject)
            {
                var now = DateTime.UtcNow;
                var bucket = buckets.TryGetValue(apiKey, out var b) ? b : (burstCapacity, now);
                double tokens = Math.Min(burstCapacity, bucket.tokens + (now - bucket.at).TotalSeconds * replenishRate);
                bool enough = tokens >= requestedTokens;
                if (enough)
                {
                    tokens -= requestedTokens;
                }
                buckets[apiKey] = (tokens, now);
                headers["X-RateLimit-Remaining"] = ((int)tokens).ToString(CultureInfo.InvariantCulture);
                headers["X-RateLimit-Requested-Tokens"] = requestedTokens.ToString(CultureInfo.InvariantCulture);
                headers["X-RateLimit-Burst-Capacity"] = burstCapacity.ToString(CultureInfo.InvariantCulture);
                headers["X-RateLimit-Replenish-Rate"] = replenishRate.ToString(CultureInfo.InvariantCulture);
                return enough;
            }
        }

        /// <summary>
        /// A MeMo from the organisation of the key: read with the MeMo library, its messageUUID must be
        /// the memo-message-uuid of the query and new. Makes a MEMO_RECEIVED event, and a LEGALLY_NOTIFIED
        /// event for a legal notification.
        /// </summary>
        public IResult AddMemo(string cvr, string uuid, string xml)
        {
            MessageHeader header;
            try
            {
                IMeMoParser parser = MeMoParserFactory.CreateParser(new MemoryStream(Encoding.UTF8.GetBytes(xml)), true);
                IMeMoStreamProcessorVisitor<MessageHeader> processor = MeMoStreamVisitorFactory.CreateProcessor<MessageHeader>();
                parser.Traverse([processor]);
                Optional<MessageHeader> result = processor.GetSingleResult();
                header = result.IsPresent() ? result.Get() : null;
            }
            catch (Exception e)
            {
                return Results.BadRequest("Not a MeMo message: " + e.Message);
            }
            if (header == null || string.IsNullOrWhiteSpace(uuid) || header.messageUUID != uuid)
            {
                return Results.BadRequest("memo-message-uuid must be the messageUUID of the MeMo's MessageHeader");
            }
            if (header.Sender?.senderID != cvr)
            {
                return Results.Json(new { error = $"The sender {header.Sender?.senderID} is not the organisation of the system ({cvr})" }, statusCode: StatusCodes.Status403Forbidden);
            }
            lock (lockObject)
            {
                if (memos.ContainsKey(uuid))
                {
                    return Results.Conflict("A MeMo with messageUUID " + uuid + " was already received");
                }
                memos[uuid] = xml;
                File.WriteAllText(Path.Combine(storeFolder, "memos", uuid + ".xml"), xml);
                AddEvent("MEMO_RECEIVED", uuid, header.messageID, cvr, header.Recipient?.recipientID, header.label);
                if (header.legalNotification)
                {
                    AddEvent("LEGALLY_NOTIFIED", uuid, header.messageID, cvr, header.Recipient?.recipientID, header.label);
                }
            }
            return Results.Created("memos/" + uuid, null);
        }

        /// <summary>A business receipt (JSON) for a MeMo; kept with the time it came, and a BUSINESS_RECEIPT event.</summary>
        public IResult AddReceipt(string cvr, string uuid, string json)
        {
            JsonObject receipt;
            try
            {
                receipt = JsonNode.Parse(json).AsObject();
            }
            catch (Exception e)
            {
                return Results.BadRequest("Not a JSON receipt: " + e.Message);
            }
            var now = DateTime.UtcNow;
            var kept = new JsonObject { ["memoUuid"] = uuid, ["organisation"] = cvr, ["received"] = now.ToString("o"), ["receipt"] = receipt };
            lock (lockObject)
            {
                receipts.Add(kept);
                File.WriteAllText(Path.Combine(storeFolder, "receipts", $"{now:yyyyMMddHHmmssfffffff}.{uuid}.json"), kept.ToJsonString(JsonOptions));
                AddEvent("BUSINESS_RECEIPT", uuid, (string)receipt["MessageId"], cvr, cvr, (string)receipt["ReceiptStatus"]);
            }
            return Results.Ok();
        }

        public IResult Contacts(string cprNumber, string cvrNumber)
        {
            if (string.IsNullOrWhiteSpace(cprNumber) == string.IsNullOrWhiteSpace(cvrNumber))
            {
                return Results.BadRequest("Give one of cprNumber and cvrNumber");
            }
            var found = contacts.Where(c => string.IsNullOrWhiteSpace(cprNumber) ? (string)c["cvrNumber"] == cvrNumber : (string)c["cprNumber"] == cprNumber);
            return Json(Page(found, 0, 100, "contacts"));
        }

        /// <summary>Organisations whose name holds the search text or whose CVR starts with it, without their contact points.</summary>
        public IResult SearchOrganisations(string search, int page, int size)
        {
            var found = organisations
                .Where(o => string.IsNullOrWhiteSpace(search)
                    || ((string)o["name"]).Contains(search.Trim(), StringComparison.InvariantCultureIgnoreCase)
                    || ((string)o["cvrNumber"]).StartsWith(search.Trim()))
                .Select(o => new JsonObject { ["name"] = (string)o["name"], ["cvrNumber"] = (string)o["cvrNumber"], ["type"] = (string)o["type"], ["targets"] = o["targets"]?.DeepClone() });
            return Json(Page(found, page, size, "organisations"));
        }

        public IResult Organisation(string cvr)
        {
            var organisation = organisations.FirstOrDefault(o => (string)o["cvrNumber"] == cvr);
            return organisation == null ? Results.NotFound("No organisation with CVR " + cvr) : Json(organisation);
        }

        /// <summary>The events of the organisation of the key (metaProperties.sender), filtered, oldest first.</summary>
        public IResult Events(string cvr, string type, string dateFrom, string dateTo, string messageUuid, int page, int size)
        {
            DateTime? from = string.IsNullOrWhiteSpace(dateFrom) ? null : DateTime.Parse(dateFrom, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
            DateTime? to = string.IsNullOrWhiteSpace(dateTo) ? null : DateTime.Parse(dateTo, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
            lock (lockObject)
            {
                var found = events
                    .Where(e => (string)e["metaProperties"]["sender"] == cvr)
                    .Where(e => string.IsNullOrWhiteSpace(type) || (string)e["type"] == type)
                    .Where(e => string.IsNullOrWhiteSpace(messageUuid) || string.Equals((string)e["metaProperties"]["messageUUID"], messageUuid, StringComparison.InvariantCultureIgnoreCase))
                    .Where(e => from == null || EventTime(e) >= from)
                    .Where(e => to == null || EventTime(e) <= to)
                    .OrderBy(EventTime);
                return Json(Page(found, page, size, "events"));
            }
        }

        private void AddEvent(string type, string messageUuid, string messageId, string sender, string recipient, string title)
        {
            var id = Guid.NewGuid().ToString("D");
            var item = new JsonObject
            {
                ["id"] = id,
                ["type"] = type,
                ["eventTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture),
                ["metaProperties"] = new JsonObject { ["messageUUID"] = messageUuid, ["messageID"] = messageId, ["sender"] = sender, ["recipient"] = recipient, ["title"] = title }
            };
            events.Add(item);
            File.WriteAllText(Path.Combine(storeFolder, "events", id + ".json"), item.ToJsonString(JsonOptions));
        }

        private static DateTime EventTime(JsonObject e)
        {
            return DateTime.Parse((string)e["eventTime"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        }

        /// <summary>The paged form of NgDP lists: currentPage, totalPages, elementsOnPage, totalElements and the items.</summary>
        private static JsonObject Page(IEnumerable<JsonObject> items, int page, int size, string name)
        {
            var all = items.ToList();
            size = Math.Max(1, size);
            var onPage = all.Skip(page * size).Take(size).Select(i => i.DeepClone()).ToArray();
            return new JsonObject
            {
                ["currentPage"] = page,
                ["totalPages"] = (all.Count + size - 1) / size,
                ["elementsOnPage"] = onPage.Length,
                ["totalElements"] = all.Count,
                [name] = new JsonArray(onPage)
            };
        }

        private static IResult Json(JsonNode node)
        {
            return Results.Text(node.ToJsonString(JsonOptions), "application/json");
        }
    }
}
