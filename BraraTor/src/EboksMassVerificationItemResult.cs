/*
 * Records one mass verification result per recipient, with timing, error text and a nullable
 * CanDeliver.
 */
using System;

namespace BraraTor {
	public class EboksMassVerificationItemResult {
		public DateTime ExecutionTime { get; set; }
		public TimeSpan Duration { get; set; }
		public string ErrorMessage { get; set; }
		public string Recipient { get; set; }
		public bool? CanDeliver { get; set; }
	}
}
