/*
 * Holds one system parameter's type, its value and a change flag. IsGeneral reads this from the
 * DefaultDescriptionAttribute on the matching enum field.
 */
using log4net;
using LorveTix.Repositories;
using System.Linq;
using System.Reflection;
using DorneNia.EnumTypes;

namespace DralaLix.WorkTasks
{
    public class SystemParameter
    {
        public SystemParameterType SystemParameterType { get; set; }
        public string Value { get; set; }
        public bool Changed { get; set; }
        public bool IsGeneral
        {
            get
            {
                // Repeats the reflection on every get; First throws if no public static enum field
                // has this value or if that field lacks the attribute.
                var defaultDescriptionV = ((DefaultDescriptionAttribute)typeof(SystemParameterType)
                    .GetFields(BindingFlags.Static | BindingFlags.Public).First(f => (SystemParameterType)f.GetValue(f) == SystemParameterType)
                    .GetCustomAttributes(typeof(DefaultDescriptionAttribute)).First());
                return defaultDescriptionV.IsGeneral;
            }
        }
    }
}
