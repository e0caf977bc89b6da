/*
 * String helpers. Two of them decode a base64 calendar invite and pull out its location data,
 * logging any failure against the customer alias and returning an empty list. Others check whether
 * a string has the shape of base64 or hex ciphertext, or of a thumbprint. The rest take a mail
 * domain, mask CPR-style numbers and normalize file extensions.
 */
using DorneNia.Logging;
using DorneNia.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DorneNia.Extensions
{
    public static class StringExtensions
    {
        public static List<Location> GetLocationsInEncodedCalendarInvite(this string value, string customerAlias)
        {
            try
            {
                // Bad base64 throws here and ends in the catch, so the caller gets an empty list.
                string decodedValue = Encoding.UTF8.GetString(Convert.FromBase64String(value));
                Regex regex = new Regex(@"X-MICROSOFT-LOCATIONS:([^\]]+\])", RegexOptions.IgnoreCase);
                // Backslashes, spaces and line breaks are removed first so the JSON array can be
                // matched even across folded lines. Spaces inside JSON values are removed as well.
                // The capture runs up to and includes the first ']'.
                Match match = regex.Match(decodedValue.Replace(@"\", "").Replace(" ", "").Replace("\r", "").Replace("\n", ""));

                if (match.Success)
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<List<Location>>(match.Groups[1].Value);
                }
            }
            catch (Exception ex)
            {
                LocalSerilogLogger.Error(ex, customerAlias, "Failed to parse CalendarInvite locations, Locations will be ignored!!");
            }
            return new List<Location>();
        }

        public static List<string> GetLocationsDisplayNamesInEncodedCalendarInviteList(this string value, string customerAlias)
        {
            try
            {
                string decodedValue = Encoding.UTF8.GetString(Convert.FromBase64String(value));
                // Requires parameters between "LOCATION;" and ':'. The capture ends at a CR, LF,
                // '|' or '^', and only the first match is used.
                Regex regex = new Regex(@"LOCATION;[^:]+:([^\r|^\n]+)", RegexOptions.IgnoreCase);
                Match match = regex.Match(decodedValue);

                if (match.Success)
                {
                    // Splits on the escaped "\;" separator and trims each part, so "Room A\; Room
                    // B" gives ["Room A", "Room B"].
                    return match.Groups[1].Value.Split(new string[] { @"\;" }, StringSplitOptions.RemoveEmptyEntries).Select(i => i.Trim()).ToList();
                }
            }
            catch (Exception ex)
            {
                LocalSerilogLogger.Error(ex, customerAlias, "Failed to parse CalendarInvite locations DisplayNames, Locations will be ignored!!");
            }
            return new List<string>();
        }

        public static bool IsAesEncryptedWithIv(this string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return false;

            // Only "#IV#" and "#iv#" are recognized as separators. Empty parts are dropped, so
            // "x#IV#" yields one part.
            string[] parts = (value ?? "").Split(new string[] { "#IV#", "#IV#".ToLower() }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2) return false;

            Regex b64Regex = new Regex(@"(^(?:[A-Za-z0-9+\/]{4})*(?:[A-Za-z0-9+\/]{2}==|[A-Za-z0-9+\/]{3}=)?)");

            // Both parts must be full base64, and the first must decode to exactly 16 bytes. The
            // regex checks run first, so the decode only sees valid text.
            return FullMatch(b64Regex, parts[0]) && FullMatch(b64Regex, parts[1]) && Convert.FromBase64String(parts[0]).Length == 16;
        }

        public static bool IsEncryptedBase64(this string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return false;
            Regex b64Regex = new Regex(@"(^(?:[A-Za-z0-9+\/]{4})*(?:[A-Za-z0-9+\/]{2}==|[A-Za-z0-9+\/]{3}=)?)");
            if (!FullMatch(b64Regex, value)) return false;
            // Decoded length must be a multiple of 16. For example, a 24-character string ending
            // in "==" decodes to 16 bytes and passes.
            return Convert.FromBase64String(value).Length % 16 == 0;
        }

        /// <summary>
        /// The regex is anchored only at the start and can match a prefix. Comparing the matched
        /// text to the whole input rejects, for example, "QUJD!", which matches only "QUJD".
        /// </summary>
        private static bool FullMatch(Regex regex, string value)
        {
            Match m = regex.Match(value);
            return m.Success && m.Value == value;
        }

        public static bool IsHexEncrypted(this string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return false;
            string filteredValue = value.TrimmSpecialCharacters();
            Regex hexRegex = new Regex(@"\A\b[0-9a-fA-F]+\b\Z");

            if (!hexRegex.IsMatch(filteredValue)) return false;
            // Length must be a multiple of 32 hex digits (16 bytes).
            return filteredValue.Length % 32 == 0;
        }

        public static bool IsThumbprint(this string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return false;
            string filteredValue = value.TrimmSpecialCharacters();
            Regex hexRegex = new Regex(@"\A\b[0-9a-fA-F]+\b\Z");

            if (!hexRegex.IsMatch(filteredValue)) return false;
            // Length must be a multiple of 40 hex digits (20 bytes). A 160-digit string satisfies
            // both this check and IsHexEncrypted.
            return filteredValue.Length % 40 == 0;
        }

        public static string GetMailDomain(this string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;

            // "user@host" gives "host". Text with no '@' is returned whole (trimmed), as is
            // "@host", because empty parts are dropped. Two or more '@' give null.
            string[] parts = value.Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 1 || parts.Length == 2)
            {
                return parts.Last().Trim();
            }
            return null;
        }

        public static string TrimmSpecialCharacters(this string value)
        {
            if (string.IsNullOrWhiteSpace(value) || value.Length == 0) return value;

            string newStr = value.Substring(1);
            while (newStr.Equals(value, StringComparison.InvariantCulture))
            {
                value = newStr;
                if (value == null || value.Length == 0) return value;
                newStr = value.Substring(1);
            }

            return value;
        }


        /// <summary>
        /// Replaces the last four digits of a six-digit-plus-optional-dash-plus-four-digit number
        /// with "xxxx". By default the number must be bounded by a non-hex character or the string
        /// edge, which the replacement keeps: "id 010190-1234." becomes "id 010190-xxxx.".
        /// </summary>
        public static string HideLast4ValuesInCpr(this string content, string postAndPrefix = null)
        {
            if (string.IsNullOrWhiteSpace(content)) return content;
            string prefix = postAndPrefix;
            string postfix = postAndPrefix;
            // A custom delimiter is used raw as regex text and as replacement text. It changes the
            // group numbers, so $1 is then the first six digits.
            string replacePrefixAndPostfix = postAndPrefix + "$1xxxx" + postAndPrefix;
            if (string.IsNullOrEmpty(postAndPrefix))
            {
                prefix = @"([^0-9a-fA-F]{1}|^)";
                postfix = @"([^0-9a-fA-F]{1}|$)";
                replacePrefixAndPostfix = "$1$2xxxx$4";
            }
            Regex regex = new Regex(prefix + @"([0-3][0-9][0-1][0-9][0-9][0-9]-?)(\d{4})" + postfix);
            content = regex.Replace(content, replacePrefixAndPostfix);
            return content;
        }

        public static bool ContainsOnlyCharacters(this string value, string characters)
        {
            // The characters are inserted unescaped into a regex character class, so '-' forms
            // ranges and ']' or '^' change its meaning. An empty value returns false.
            Regex regex = new Regex("^[" + characters + "]+$");
            return regex.IsMatch(value);
        }

        public static string GetFileExtension(this string filename)
        {
            if (string.IsNullOrWhiteSpace(filename)) return string.Empty;
            // "Report.PDF" gives "pdf"; a name with no extension gives an empty string.
            string extension = Path.GetExtension(filename)?.Trim();
            if (string.IsNullOrWhiteSpace(extension)) return string.Empty;
            if (extension.StartsWith(".")) extension = extension.Substring(1);
            return extension.ToLowerInvariant();
        }
    }
}
