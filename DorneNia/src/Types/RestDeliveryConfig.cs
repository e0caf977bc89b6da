/*
 * Describes a REST delivery: an ID, a secure mailbox, two e-Boks delivery settings of the same
 * shape, and a physical mail setting. It holds data only.
 */
namespace DorneNia.Types
{
    public class RestDeliveryConfig
    {
        public string DeliveryId { get; set; }
        public string SecureMailBoxForMailDelivery { get; set; }
        public RestEboksDeliveryConfig EboksDeliveryConfig { get; set; }
        public RestEboksDeliveryConfig EboksSignatureDeliveryConfig { get; set; }

        public RestPhysicalMailDeliveryType PhysicalMailDelivery { get; set; }
    }

    public class RestEboksDeliveryConfig
    {
        public bool Cvr { get; set; }
        public bool Cpr { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public bool Lookup { get; set; }
        /// <summary>
        /// Nullable, so an unset order is distinct from zero.
        /// </summary>
        public int? Order { get; set; }

        public string SecureMailBoxMailAddress { get; set; }

        public string SysId { get; set; }
    }
}
