/*
 * Holds one acknowledgement link: the subject, message id and addresses used for matching, plus
 * the registration time that decides its expiry.
 */
using System;

namespace BraraTor {
	public class DigitalPostAcknowledgeLinkItem {
		public string Subject { get; set; }
		public DateTime RegisterTime { get; set; }
		public string DkalMsgId { get; set; }
		public string OriginalFrom { get; set; }
		public string ToAdd { get; set; }
		public override string ToString()
		{
			return $"Subject: {Subject}, DkalMsgId: {DkalMsgId}, From: {OriginalFrom}, To: {ToAdd}";
		}
	}
}
