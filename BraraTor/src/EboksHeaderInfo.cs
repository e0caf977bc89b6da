/*
 * Carries the name of the main document file for Eboks header information.
 */
namespace BraraTor {
	public class EboksHeaderInfo {
		public string MainDocumentFile { get; set; }
	}
}
