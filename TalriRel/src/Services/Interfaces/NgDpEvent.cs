/*
 * Holds one event record and renders its FullEvent text as a PDF through an HTML page.
 */
using System;
using Dk.Digst.Digital.Post.Memolib.Util;
using DorneNia.Extensions;
using NReco.PdfGenerator;

namespace TalriRel.Services.Interfaces
{
    public class NgDpEvent
    {
        public System.Guid MessageUuid { get; set; }
        public DateTime EventTime { get; set; }
        public string Title { get; set; }
        public string Recipient { get; set; }
        public string FullEvent { get; set; }

        public byte[] CreatePdf()
        {
            // FullEvent first goes through HideLast4ValuesInCpr and is then HTML-encoded, so
            // markup characters print as literal text. The pre-wrap span keeps the original line
            // breaks and spacing.
            string preHTMLCC =
@"<!DOCTYPE html>
<html>
<body>
<span style=""white-space: pre-wrap"">" + System.Net.WebUtility.HtmlEncode(FullEvent.HideLast4ValuesInCpr("\"")) + @"</span>
</body>
</html>";

            HtmlToPdfConverter? preHTMLCovConverter = new HtmlToPdfConverter();
            preHTMLCovConverter.License.SetLicenseKey("YOUR_LICENSE_OWNER", "YOUR_LICENSE_KEY");
            // Returns the PDF as a byte array produced by the NReco converter.
            return preHTMLCovConverter.GeneratePdf(preHTMLCC);
        }
    }
}
