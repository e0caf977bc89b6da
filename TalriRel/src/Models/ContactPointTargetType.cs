using System.Runtime.Serialization;

namespace TalriRel.Models
{
    /*
     * Enum http://schemas.microsoft.com/2003/10/Serialization/ used to provide enum values when serializing the enum for api communication.
     */
    public enum ContactPointTargetType
    {
        /// <summary>
        /// EnumMember values give the upper case names used on the wire instead of the C# member
        /// names.
        /// </summary>
        [EnumMember(Value = "CITIZEN")]
        Citizen,
        [EnumMember(Value = "COMPANY")]
        Company,
        [EnumMember(Value = "AUTHORITY")]
        Authority,
    }
}
