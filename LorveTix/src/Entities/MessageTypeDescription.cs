using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DorneNia.EnumTypes;

namespace LorveTix.Entities
{
    /// <summary>
    /// A customer's own text for one message type.
    /// </summary>
    public class MessageTypeDescription
    {
        [Key]
        [Column(Order = 0)]
        public MessageType MessageType { get; set; }

        [Key]
        [Column(Order = 1)]
        public string Customer { get; set; }

        public string Decription { get; set; }
    }
}
