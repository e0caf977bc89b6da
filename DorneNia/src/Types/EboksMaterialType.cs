/*
 * Describes a material type by its type code, name and optional order, with flags for Cvr, Cpr,
 * Lookup and Sign.
 */
namespace DorneNia.Types
{
    public class EboksMaterialType
    {
        public bool Cvr { get; set; }
        public bool Cpr { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public bool Lookup { get; set; }
        public int? Order { get; set; }
        public bool Sign { get; set; }
    }
}
