/*
 * Holds a Graph message's ids, folder and raw MIME text.
 */
namespace BraraTor {
	public class GraphMessage {
		public string MessageId { get; set; }
		public string UserId { get; set; }
		public string FolderId { get; set; }
		public string RawMimeString { get; set; }
	}
}
