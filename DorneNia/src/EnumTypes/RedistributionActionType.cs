/*
 * Holds a single redistribution action, Move, which has value 0 and is therefore also the default.
 */
namespace DorneNia.EnumTypes
{
    public enum RedistributionActionType
    {
        Move
    }
}
