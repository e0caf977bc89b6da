/*
 * Carries a Bcc address list, created empty so Add works without a null check.
 */
namespace DorneNia.Types
{
    using System.Collections.Generic;

    public class ExtraMailAttachmentInfo
	{
        public ExtraMailAttachmentInfo()
        {
            BccList = new List<string>();
        }

        public List<string> BccList { get; set; }
    }
}
