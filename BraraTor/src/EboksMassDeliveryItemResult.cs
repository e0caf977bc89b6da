/*
 * Records the outcome of one Eboks mass-delivery item: recipient, message id, timing and any
 * error.
 */
using System;

namespace BraraTor {
	public class EboksMassDeliveryItemResult {
		public string MessageId { get; set; }
		public DateTime ExecutionTime { get; set; }
		public TimeSpan Duration { get; set; }
		public string ErrorMessage { get; set; }
		public string Recipient { get; set; }
	}
}
