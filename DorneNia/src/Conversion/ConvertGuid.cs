/*
 * Packs a text into a fixed number of Guids and unpacks it again. Encoding takes the UTF-8 bytes
 * and pads them with '+' to exactly 16 bytes per Guid. Each 16-byte slice becomes a Guid through
 * its 32-digit hex string. Decoding reads each Guid's "N" hex digits back into the same bytes in
 * order, then strips the padding.
 */
using DorneNia.Extensions;
using DorneNia.Logging;
using System;
using System.Linq;
using System.Text;

namespace DorneNia.Conversion
{
    public class ConvertGuid
    {
        public static Guid[] Convert(string stringToConvert, int numberOfUniqueIdentifiers)
        {
            if (string.IsNullOrWhiteSpace(stringToConvert))
            {
                return null;
            }

            byte[] stringInBytes = null;
            string modifier = String.Empty;
            // Each pass adds one '+' (one byte) to the previous attempt, so the loop stops at the
            // first length that is a multiple of 16 and at least 16 × count. Example: "abc" (3
            // bytes) with 1 Guid gains 13 '+' and reaches 16 bytes.
            do
            {
                stringInBytes = Encoding.UTF8.GetBytes(stringToConvert + modifier);
                modifier = modifier + "+"; // add + till the value can fit into the guids
            } while (stringInBytes.Length % 16 != 0 || stringInBytes.Length / 16 < numberOfUniqueIdentifiers); // keep adding + till we have enough space to fit string into the guid

            // Only input longer than 16 × count bytes gets here. For example, 20 bytes with 1 Guid
            // is padded to 32 bytes, which is 2 slices, so null is returned.
            if (stringInBytes.Length / 16 != numberOfUniqueIdentifiers || stringInBytes.Length % 16 != 0)
            {
                LocalSerilogLogger.Error(null, $"failed to fit {stringToConvert} into {numberOfUniqueIdentifiers.ToString()} guids");
                return null;
            }

            // Slice i covers bytes 16i to 16i+15, and its hex form goes to the Guid string parser.
            return Enumerable.Range(0, numberOfUniqueIdentifiers).Select(i => new Guid(ByteArrayToString(stringInBytes.Skip(i * 16).Take(16).ToArray()))).ToArray();
        }

        public static string Convert(Guid[] guids)
        {
            if (guids == null || guids.Length == 0)
            {
                return null;
            }

            try
            {
                // Each Guid gives back its 16 bytes in the order they were packed. A '+' that
                // ended the original text is stripped along with the padding.
                byte[] bytes = guids.SelectMany(g => StringToByteArray(g.ToString("N"))).ToArray();

                // Trimming trailing '+' strips the padding while keeping any '+' inside the original text.
                return Encoding.UTF8.GetString(bytes).TrimEnd('+');
            }
            catch (Exception ex)
            {
                // Failures are logged with the Guids in "D" form, and null is returned instead of
                // throwing.
                LocalSerilogLogger.Error(ex, null, $"failed to convert guids to string: { String.Join(",", guids.Select(g => g.ToString("D")))}");
                return null;
            }
        }

        private static byte[] StringToByteArray(String hex)
        {
            // Parses two hex digits at each even index, so "0AFF" gives 0x0A and 0xFF.
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => System.Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        private static string ByteArrayToString(byte[] ba)
        {
            // BitConverter gives "0A-FF"; removing the dashes leaves plain hex such as "0AFF".
            return BitConverter.ToString(ba).Replace("-", "");
        }
    }
}
