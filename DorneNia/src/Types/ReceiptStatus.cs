/*
 * Defines receipt statuses that Json.NET reads and writes as the EnumMember strings, such as
 * "NOT_ALLOWED", rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace DorneNia.Types
{
    /// <summary>
    /// Renaming a member keeps its JSON text, but editing a Value string changes what is written
    /// and expected.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ReceiptStatus
    {
        [EnumMember(Value = "COMPLETED")]
        Completed,
        [EnumMember(Value = "NOT_ALLOWED")]
        NotAllowed,
        [EnumMember(Value = "INVALID")]
        Invalid,
        [EnumMember(Value = "RECEIVED")]
        Received,
        [EnumMember(Value = "ERROR")]
        Error,
        [EnumMember(Value = "CONTENT_FILE_TOO_LARGE")]
        ContentFileTooLarge
    }
}
