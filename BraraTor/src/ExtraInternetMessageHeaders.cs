/*
 * Wraps a message's extra internet headers and stores every header name in lowercase, so lookups
 * ignore case. It also picks out the customer-specific headers for logging or for return. A null
 * header dictionary stays null, and every member then finds nothing.
 */
using DorneNia.Extensions;
using DorneNia.Logging;
using System.Collections.Generic;
using System.Linq;
using System;

namespace BraraTor
{

	public class ExtraInternetMessageHeaders {
		private readonly Dictionary<string, List<string>> internetMessageHeaders;

		public ExtraInternetMessageHeaders(Dictionary<string, List<string>> internetMessageHeaders) {
			// Two names that differ only in case become one key, which makes ToDictionary throw
			// ArgumentException.
			this.internetMessageHeaders = internetMessageHeaders?.ToDictionary(d => d.Key.ToLower(), d => d.Value);
		}

		public bool ContainsHeader(string headername) {
			return internetMessageHeaders != null && internetMessageHeaders.ContainsKey(headername.ToLower());
		}
		public string GetInternetMessageHeader(string headername) {
			if (internetMessageHeaders != null && internetMessageHeaders.ContainsKey(headername.ToLower())) {
				// Only the first value of a repeated header is returned.
				return internetMessageHeaders[headername.ToLower()].FirstOrDefault();
			}
			return null;
		}

		public void LogXCalvevelHeaders(string customerAlias) {
			if (internetMessageHeaders != null) {
				// The Exchange header name is lowercased to match the stored keys; in its
				// mixed-case form Contains could never match it.
				if (internetMessageHeaders.Keys.Any(k => k.Contains("calvevel") || k.Contains("ixnebex") || k.Contains("X-MS-Exchange-Organization-MessageDirectionality".ToLower()))) {
					LocalSerilogLogger.Information(customerAlias, $"Relevant X customer headers found not part of the mime: {Environment.NewLine}" + internetMessageHeaders.Where(k => k.Key.Contains("calvevel") || k.Key.Contains("ixnebex") || k.Key.Contains("X-MS-Exchange-Organization-MessageDirectionality".ToLower())).Select(k => k.Key + " : " + k.Value.JoinToString(";")).JoinToString(Environment.NewLine));
				}
			}
		}

		public Dictionary<string, List<string>> CalvevelHeaders() => internetMessageHeaders?.Where(k => k.Key.Contains("calvevel") || k.Key.Contains("ixnebex")).ToDictionary(k => k.Key, k => k.Value);
	}
}
