/*
 * Carries one parsed batch receipt line, filled in with details from its tracking file, to the
 * action that EboksBatchRecipt calls for each line.
 */
using DorneNia.EnumTypes;

namespace BraraTor
{
	public class EboksBatchReciptDataItem
	{
		public string Recipient { get; set; }
		public string MessageId { get; set; }
		public int Code { get; set; }
		public string From { get; set; }
		public string MailBoxAddress { get; set; }
		public string Subject { get; set; }
		public ReceiptMailType ReceiptMailType { get; set; }
		public string Message { get; set; }
	}
}
