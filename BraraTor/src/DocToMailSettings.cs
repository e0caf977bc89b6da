/*
 * Settings for document-to-mail delivery: endpoint, certificate, user name, sender, document type
 * and an Eboks interface flag.
 */
namespace BraraTor
{
	public class DocToMailSettings
	{
		public bool UseAsEboksInterface { get; set; }
		public string Certificate { get; set; }
		public string Url { get; set; }
		public string UserName { get; set; }
		public string Sender { get; set; }
		public string DocumentType { get; set; }
	}
}
