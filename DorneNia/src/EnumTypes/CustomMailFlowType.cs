/*
 * Names three mail flow kinds, numbered 0 to 2 in declaration order.
 */
namespace DorneNia.EnumTypes
{
    public enum CustomMailFlowType
    {
        Internal,
        ForcedTls,
        AssumeTlsTrue
    }
}
