using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using DorneNia.EnumTypes;

namespace LorveTix.Entities
{
    /// <summary>
    /// One stored parameter value per type and customer. The key order (type, customer) is the
    /// order GetById takes.
    /// </summary>
    public class SystemParameter
    {
        [Key]
        [Column(Order = 0)]
        public SystemParameterType ParameterType { get; set; }

        [Key]
        [Column(Order = 1)]
        public string Customer { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// False for stored types the enum no longer describes.
        /// </summary>
        public bool HasAttribute()
        {
            return GetDescriptionAttribute(ParameterType) != null;
        }

        public bool IsGeneral()
        {
            return GetDescriptionAttribute(ParameterType)?.IsGeneral == true;
        }

        /// <summary>
        /// The DefaultDescriptionAttribute of the enum member, or null when the value has no
        /// member or the member no attribute.
        /// </summary>
        public static DefaultDescriptionAttribute GetDescriptionAttribute(SystemParameterType type)
        {
            return typeof(SystemParameterType).GetField(type.ToString(), BindingFlags.Static | BindingFlags.Public)?.GetCustomAttribute<DefaultDescriptionAttribute>();
        }
    }
}
