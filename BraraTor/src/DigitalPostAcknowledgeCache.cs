/*
 * Keeps a short-lived list of digital post acknowledgement links for each customer inside one
 * singleton, so every caller shares the same dictionary. Adding and finding both take the same
 * lock. Both first drop the customer's items registered more than 30 minutes ago, then add to or
 * search the list that is left. A search tries three matches in turn: the exact message id, then
 * receiver plus subject, then subject alone.
 */
using DorneNia;
using DorneNia.Container;
using DorneNia.Logging;
using DorneNia.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraraTor {
	[Service(typeof(IDigitalPostAcknowledgeCache), Lifestyle = Castle.Core.LifestyleType.Singleton)]
	public class DigitalPostAcknowledgeCache : IDigitalPostAcknowledgeCache {
		/// <summary>
		/// Keyed by customer alias. Each list is created on first use and is only read or changed
		/// while syncRoot is held.
		/// </summary>
		private Dictionary<string,List<DigitalPostAcknowledgeLinkItem>> digitalPostAcknowledgeLinkItems = new Dictionary<string, List<DigitalPostAcknowledgeLinkItem>>();
		private readonly IDataAccessCache dataAccessCache;
		private readonly object syncRoot = new object();

		public DigitalPostAcknowledgeCache(IDataAccessCache dataAccessCache) {
			this.dataAccessCache = dataAccessCache;
		}

		public void AddDigitalPostAcknowledgeLinkItem(DigitalPostAcknowledgeLinkItem item, string customerAlias) {
			lock (syncRoot) {
				List<DigitalPostAcknowledgeLinkItem> acknowledgeItems = CleanupDigitalPostAcknowledgeList(customerAlias);
				acknowledgeItems.Add(item);
			}
		}

		public DigitalPostAcknowledgeLinkItem FindDigitalPostAcknowledgeLinkItem(string msgId, string dkalReceiver, string subject, string customerAlias) {
			lock (syncRoot) {
			List<DigitalPostAcknowledgeLinkItem> acknowledgeLinks = CleanupDigitalPostAcknowledgeList(customerAlias);
			DigitalPostAcknowledgeLinkItem result = null;
			if (!string.IsNullOrEmpty(msgId)) {
				result = acknowledgeLinks.FirstOrDefault(d => msgId == d.DkalMsgId);
				if (result != null) {
					LocalSerilogLogger.Information(customerAlias, "Found DigitalPostAcknowledgeLink from DkalMsgId ");
				}
			}
			if (result == null && !string.IsNullOrEmpty(dkalReceiver)) {
				// Keeps items whose ToAdd contains the receiver and whose stored Subject appears
				// inside the given subject, then prefers the closest length. For the subject "Re:
				// Invoice 12", a stored "Invoice 12" (difference 4) wins over "Invoice"
				// (difference 7). OrderBy is stable, so ties keep insertion order.
				var byReceiver = acknowledgeLinks.Where(d => d.ToAdd.Contains(dkalReceiver)).Where(d => subject.Contains(d.Subject)).Select(d=> new { Item =d , SizeDiff = Math.Abs(subject.Length - d.Subject.Length)} ).OrderBy(d => d.SizeDiff).Select(d => d.Item);
				result = byReceiver.FirstOrDefault();
				if (result != null) {
					LocalSerilogLogger.Information(customerAlias, "Found DigitalPostAcknowledgeLink for dkalReceiver ");
				}
			}
			if (result == null) {
				// Same ranking as above but without the receiver filter, so this last step can
				// match an item addressed to someone else.
				var bySubject = acknowledgeLinks.Where(d => subject.Contains(d.Subject)).Select(d => new { Item = d, SizeDiff = Math.Abs(subject.Length - d.Subject.Length) }).OrderBy(d => d.SizeDiff).Select(d => d.Item);
				result = bySubject.FirstOrDefault();
				if (result != null) {
					LocalSerilogLogger.Information(customerAlias, "Found DigitalPostAcknowledgeLink from subject only ");
				}
			}
			return result;
			}
		}

		private List<DigitalPostAcknowledgeLinkItem> CleanupDigitalPostAcknowledgeList(string customerAlias) {
			List<DigitalPostAcknowledgeLinkItem> acknowledgeLinks = GetCustomerAcknowledgeList(customerAlias);
			DateTime now = Time.Now();
			// ToList copies the expired items first, because removing from the list while the
			// Where query is still enumerating it would throw.
			acknowledgeLinks.Where(d => now.Subtract(d.RegisterTime).TotalMinutes > 30).ToList().ForEach(i => acknowledgeLinks.Remove(i)); // Remove acknowledgeLinks older than 30 minutes

			return acknowledgeLinks;
		}

		private List<DigitalPostAcknowledgeLinkItem> GetCustomerAcknowledgeList(string customerAlias) {
			if (!digitalPostAcknowledgeLinkItems.ContainsKey(customerAlias)) {
				digitalPostAcknowledgeLinkItems[customerAlias] = new List<DigitalPostAcknowledgeLinkItem>();
			}
			return digitalPostAcknowledgeLinkItems[customerAlias];
		}

		
	}
}
