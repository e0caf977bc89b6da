/*
 * Wraps a Chilkat Mime stored with its message id, EWS or Graph message and customer alias, and
 * answers header lookups against it. GetInternetMessageHeader tries the InternetMessageHeaders
 * collection first and falls back to the MIME headers only on request. CheckHeader matches one
 * MIME header against a case-insensitive regex. Dispose clears the encryption certificates,
 * disposes the Mime and nulls the field, so MIME-based members must not be used afterwards.
 */
using Chilkat;
using System.Text.RegularExpressions;
using Microsoft.Exchange.WebServices.Data;

namespace BraraTor
{
    public class RawMime : IRawMime
    {
        protected Mime mime;
        protected uint msgId;

        public RawMime(Mime mime, uint msgId, EmailMessage ewsMail, GraphMessage graphMessage, string customerAlias)
        {
            this.mime = mime;
            this.msgId = msgId;
            EwsMail = ewsMail;
            GraphMessage = graphMessage;
            CustomerAlias = customerAlias;
        }

        public EmailMessage EwsMail { get; private set; }

        public GraphMessage GraphMessage { get; private set; }

        public string CustomerAlias { get; private set; }

        public uint MsgId 
        { 
            get
            {
                return msgId;
            }
        }

        public Mime Mime
        {
            get
            {
                return mime;
            }
        }

        public ExtraInternetMessageHeaders InternetMessageHeaders { get; set; }
        
        public bool CheckHeader(string headerName, string headerFilter)
        {
            // A missing header name or filter counts as a match, so an unset filter always passes.
            if (string.IsNullOrEmpty(headerName) || string.IsNullOrEmpty(headerFilter))
            {
                return true;
            }

            // A header absent from the MIME is matched as an empty string, so a filter such as ^$
            // matches it.
            var regEx = new Regex(headerFilter, RegexOptions.IgnoreCase);
            return regEx.IsMatch(mime.GetHeaderField(headerName) ?? "");
        }

        /// <summary>
        /// Whitespace-only values count as absent at both steps, and null comes back when neither
        /// source has a value.
        /// </summary>
        public string GetInternetMessageHeader(string headername, bool lookInMimeAsWell)
        {
            var headerValue = InternetMessageHeaders?.GetInternetMessageHeader(headername);
            if (!string.IsNullOrWhiteSpace(headerValue))
            {
                return headerValue;
            }

            // Not part of InternetMessageHeaders - search in mime as well
            if (lookInMimeAsWell && mime != null)
            {
                headerValue = mime.GetHeaderField(headername);
                if (!string.IsNullOrWhiteSpace(headerValue))
                {
                    return headerValue;
                }
            }
            // The header could not be found
            return null;
        }

        public override string ToString()
        {
            if (mime!=null)
            {
                return "raw mime with subject:"+ mime.GetHeaderField("Subject");
            }

            return base.ToString();
        }

        /// <summary>
        /// Calling it a second time skips the Mime work because the field is already null.
        /// </summary>
        public virtual void Dispose()
        {
            if (mime != null)
            {
                mime.ClearEncryptCerts();
                mime.Dispose();
            }
            mime = null;
        }

    }
}
