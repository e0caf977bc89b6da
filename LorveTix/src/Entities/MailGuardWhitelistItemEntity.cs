/*
 * Key-only entity: a row is the pair of address-or-domain and customer, so the same entry can be
 * listed for several customers.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LorveTix.Entities
{
    public class MailGuardWhitelistItemEntity
    {
        [Key]
        [Column(Order = 0)]
        public string MailAddressOrDomain { get; set; }

        [Key]
        [Column(Order = 1)]
        public string Customer { get; set; }
    }
}
