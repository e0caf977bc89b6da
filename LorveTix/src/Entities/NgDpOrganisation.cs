/*
 * Organisation row keyed by CVR then customer, with sender and receiver key columns and an
 * IsPrivate flag. Entity Framework links its contact points through a foreign key that it adds to
 * their table.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LorveTix.Entities
{
    public class NgDpOrganisation
    {
        [Key]
        [Column(Order = 0)]
        public string Cvr { get; set; }

        [Key]
        [Column(Order = 1)]
        public string Customer { get; set; }

        public string Name { get; set; }
        public string ForcedLabelAsSender { get; set; }
        public string SenderSystemApiKey { get; set; }
        public string ReceiverSystemApiKey { get; set; }
        public bool IsPrivate { get; set; }
        /// <summary>
        /// Not virtual, so not lazy-loaded; it is null unless loaded with Include.
        /// </summary>
        public ICollection<NgDpContactPoint> ContactPoints { get; set; }
    }
}
