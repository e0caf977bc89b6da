namespace SyraVan.Extensions
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using ChilkatUtil;
    using DorneNia.Extensions;
    using DorneNia.Logging;
    using DorneNia.Exceptions;

    /// <summary>
    /// Extensions for the Chilkat.Email object type
    /// </summary>
    public static class ChilkatExtensions
    {
        /// <summary>
        /// Round-trips the email through its MIME text. It never returns null: if Chilkat cannot
        /// load the MIME, it throws IxnebexSystemException carrying Chilkat's error text.
        /// </summary>
        public static Chilkat.Mime ConvertToMime(this Chilkat.Email email)
        {
            // The Chilkat unlock runs before the Mime object is created and loaded.
            ChilkatUtility.UnlockChilkat();
            var mime = new Chilkat.Mime();
            if (!mime.LoadMime(email.GetMime()))
            {
                throw new IxnebexSystemException("Failed to convert Email to mime: " + System.Environment.NewLine + mime.LastErrorText);
            }

            return mime;
        }

        /// <summary>
        /// Deep copy made by serializing to MIME and parsing it back, so edits to the result do not
        /// touch the source. It throws the same exceptions as the two conversions.
        /// </summary>
        public static Chilkat.Email Clone(this Chilkat.Email email)
        {
            return ConvertToEmail(ConvertToMime(email));
        }


        /// <summary>
        /// Svarer til at teste om attachementet findes.
        /// </summary>
        /// <param name="email"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool AttachemtExist(this Chilkat.Email email, string filename)
        {
            if (email == null)
            {
                return false;
            }

            // Only an exact, case-sensitive filename match counts as existing.
            return GetMetaData(email, filename) != null;
        }

        public static string ExtractDkalMsgID(this Chilkat.Email email, string filename)
        {
            if (email == null)
            {
                return null;
            }

            // getting Form.xml from attachment(s)
            var bytes = GetMetaData(email, filename);
            if (bytes == null)
            {
                return null;
            }

            ////getting the msgid using regex
            var regex = new Regex(@"<MeddelelseIdentifikator>(\S+)</MeddelelseIdentifikator>");
            // Only the first element is used. A value containing whitespace cannot match \S+, so
            // it gives null.
            var match = regex.Match(bytes);

            return !match.Success ? null : match.Groups[1].Value;
        }

        /// <summary>
        /// Returns the UTF-8 text of the first attachment whose filename equals filename exactly.
        /// Returns null when no attachment matches, including when the email has none.
        /// </summary>
        private static string GetMetaData(Chilkat.Email email, string filename)
        {
            // We use utf-8 because it supports CPR numbers with letters in them.
            return Enumerable.Range(0, email.NumAttachments)
           .Where(i => email.GetAttachmentFilename(i) == filename)
           .Select(i=> email.GetAttachmentString(i,"utf-8")).FirstOrDefault();
        }

        // Der som FallBack ekstraheres cpr ellert cvr.
        public static string ExtractDkalIdentificator(this Chilkat.Email email, string filename)
        {
            if (email == null)
            {
                return null;
            }

            var bytes = GetMetaData(email, filename);

            if (bytes == null)
            {
                return null;
            }

            // The pattern starts at ">", so the element name or namespace prefix of the opening
            // tag does not matter. A CPR value always takes precedence: CVR is tried only when no
            // CPR match is found.
            var regex = new Regex(@">(\S+)</CPRnummerIdentifikator>");
            var match = regex.Match(bytes);
            if (match.Success && !string.IsNullOrEmpty(match.Groups[1].Value))
            {
                return match.Groups[1].Value;
            }

            regex = new Regex(@">(\S+)</CVRnummerIdentifikator>");
            match = regex.Match(bytes);
            if (match.Success && !string.IsNullOrEmpty(match.Groups[1].Value))
            {
                return match.Groups[1].Value;
            }

            return null;
        }

        /// <summary>
        /// prefix and postfix are inserted into the pattern as regex text, not escaped. Characters
        /// such as '.', '(' or '?' keep their regex meaning.
        /// </summary>
        public static string ExtractDkalData(this Chilkat.Email email, string filename, string prefix, string postfix)
        {
            if (email == null)
            {
                return null;
            }

            var bytes = GetMetaData(email, filename);

            if (bytes == null)
            {
                return null;
            }

            var regex = new Regex(prefix + @"(\S+)" + postfix);
            var match = regex.Match(bytes);

            return match.Success && !string.IsNullOrEmpty(match.Groups[1].Value) ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// Throws rather than returning a partially parsed email.
        /// </summary>
        public static Chilkat.Email ConvertToEmail(this Chilkat.Mime mime)
        {
            var email = new Chilkat.Email();
            if (!email.SetFromMimeText(mime.GetMime()))
            {
                throw new IxnebexSystemException("Failed to convert Mime to Email: " + System.Environment.NewLine + email.LastErrorText);
            }

            return email;
        }

        /// <summary>
        /// An event must be registrated as .ics files uses attachments
        /// </summary>
        /// <param name="mime"></param>
        /// <returns></returns>
        public static bool IsCalendarInvite(this Chilkat.Mime mime)
        {
            var contentType = "text/calendar";
            // already registrated
            if (contentType.Equals(mime.ContentType, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            // check all mime parts for calendar information
            if (CheckMimePartsForCalendarInvite(mime, contentType))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Depth-first walk over all parts, stopping at the first text/calendar part found.
        /// </summary>
        private static bool CheckMimePartsForCalendarInvite(Chilkat.Mime mime, string contentType)
        {
            for (var i = 0; i < mime.NumParts; i++)
            {
                var submime = mime.GetPart(i);
                if (contentType.Equals(submime.ContentType, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                if (CheckMimePartsForCalendarInvite(submime, contentType))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removed spam host names from the mime to optimize spam filter pattern behavior 
        /// </summary>
        /// <param name="mime"></param>
        /// <returns></returns>
        public static Chilkat.Mime CleanUpCalendarMime(this Chilkat.Mime mime)
        {
            ChilkatUtility.UnlockChilkat();
            var clone = new Chilkat.Mime();
            clone.LoadMime(mime.GetMime());
            clone.RemoveHeaderField("Received", true);
            clone.RemoveHeaderField("Message-ID", true);
            // Message-ID is removed before this add, so the copy carries only the new value: a
            // GUID in "N" form, 32 hex digits with no hyphens or angle brackets.
            clone.AddHeaderField("Message-ID", Guid.NewGuid().ToString("N"));

            return clone;
        }

        /// <summary>
        /// The tunnel header wins over Return-Path wherever each appears in the body. Both header
        /// names are matched case-sensitively with exactly one space after the colon. The address
        /// is normalised by TrimMailAddress, which can throw.
        /// </summary>
        public static string ReturnPathMailAddress(this string body)
        {
            // tunnel mail NDR return path header used when migrating to office365
            var regex = new Regex(@"x-calveveltunnelmailndrreturnpath: (\S+)");
            var match = regex.Match(body);
            if (match.Success)
            {
                var retuenPath = match.Groups[1].Value.TrimMailAddress();
                LocalSerilogLogger.Information(null,"x-calveveltunnelmailndrreturnpath located: " + retuenPath);
                return retuenPath;
            }
            
            regex = new Regex(@"Return-Path: (\S+)");
            match = regex.Match(body);
            if (match.Success)
            {
                var retuenPath = match.Groups[1].Value.TrimMailAddress();
                LocalSerilogLogger.Information(null, "Reply-To located: " + retuenPath);
                return retuenPath;
            }

            return null;
        }

        /// <summary>
        /// Uses the same pattern as the first lookup in ReturnPathMailAddress; the two must stay in
        /// step.
        /// </summary>
        public static bool HasCalvevelTunnelmailNdrReturnPathHeader(this string body)
        {
            // WORKAROUND for office365 email delivery issue
            var regex = new Regex(@"x-calveveltunnelmailndrreturnpath: (\S+)");
            var match = regex.Match(body);

            return match.Success;
        }

        /// <summary>
        /// Extracts relevant email information from a name if needed.
        /// E.g. sender of an email appear as 'DKAL Test' org <test@mail.example>.
        /// The function returns test@mail.example as result
        /// </summary>
        /// <param name="address"></param>
        /// <param name="toLowerInvariant"></param>
        /// <returns></returns>
        public static string TrimMailAddress(this string address, bool toLowerInvariant = true)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return null;
            }

            // Searching for emails within <>: This is may be required for software under network management that 
            // tunnels mail headers into the email body. In this instance we use the last one found
            // in order to parse double mapped headers such as:
            // Sender: John Doe <jdoe@mail.example>
            // X-Tunnelmail-Ndr-Return-Path: <jdoe@mail.example>
            var regexWithinBrackets = new Regex(@"<\s*(\S+)\s*>");
            var matches = regexWithinBrackets.Matches(address);
            if (matches.Count > 0)
            {
                address = matches[matches.Count - 1].Groups[matches[matches.Count - 1].Groups.Count - 1].Value; // take last group last match
            }

            // Searching for emails within quotes. May also appear in email address headers
            var regexWithinQuotes = new Regex("'\\s*(\\S+)\\s*'");
            matches = regexWithinQuotes.Matches(address);
            if (matches.Count > 0)
            {
                address = matches[matches.Count - 1].Groups[matches[matches.Count - 1].Groups.Count - 1].Value; // take last group last match
            }

            // remove brackets to support mails as the following johnnie()@mail.example
            var mailAddressBracketsRemoved = address.Replace("(", "").Replace(")", "").Trim();

            if (toLowerInvariant)
            {
                mailAddressBracketsRemoved = mailAddressBracketsRemoved.ToLowerInvariant();
            }

            // remove special chars
            var trimmedMail = mailAddressBracketsRemoved.TrimmSpecialCharacters();

            // check if trimmed value is same as raw value
            if (!mailAddressBracketsRemoved.Equals(trimmedMail, StringComparison.InvariantCultureIgnoreCase))
            {
                // TrimmSpecialCharacters must leave the address unchanged apart from case, since
                // the check ignores case. Any other change throws instead of returning an altered
                // address.
                throw new Exception("It was not possible to trim the mail address without changing it (" + mailAddressBracketsRemoved + "!=" + trimmedMail + ")");
            }

            return trimmedMail;
        }
    }
}
