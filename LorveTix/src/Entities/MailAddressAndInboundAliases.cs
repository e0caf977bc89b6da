using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LorveTix.Entities
{
    /// <summary>
    /// An unconfigured mail address of a customer with its inbound aliases.
    /// </summary>
    public class MailAddressAndInboundAliases
    {
        [Key]
        [Column(Order = 0)]
        public string MailAddress { get; set; }

        [Key]
        [Column(Order = 1)]
        public string Customer { get; set; }

        /// <summary>
        /// The aliases joined with ';'.
        /// </summary>
        public string InboundMailAliases { get; set; }
    }
}
