using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DorneNia.EnumTypes;

namespace LorveTix.Entities
{
    /// <summary>
    /// How mail to or from one address or domain of a customer is handled; one row per address
    /// or domain.
    /// </summary>
    public class CustomMailFlowEntity
    {
        [Key]
        [Column(Order = 0)]
        public string MailAddressOrDomain { get; set; }

        [Key]
        [Column(Order = 1)]
        public string Customer { get; set; }

        public CustomMailFlowType MailFlowType { get; set; }
    }
}
