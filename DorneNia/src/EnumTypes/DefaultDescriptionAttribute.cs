/*
 * An attribute that only carries plain settable metadata properties; no code here reads or
 * validates them.
 */
using System;

namespace DorneNia.EnumTypes
{
    public class DefaultDescriptionAttribute : Attribute
    {
        public string Description { get; set; }
        public DescriptionType DescriptionType { get; set; }
        public string ValidValues { get; set; }
        public bool IsGeneral { get; set; }
        public bool Hide { get; set; }
        public string RegExFilter { get; set; }
    }
}
