/*
 * Names six description kinds, numbered 0 to 5 in declaration order.
 */
namespace DorneNia.EnumTypes
{
    public enum DescriptionType
    {
        Text,
        Boolean,
        Integer,
        Double,
        SecureString,
        PathMustExistInFileSystemOnHost
    }
}
