/*
 * Row pairing a from-domain with a to-domain for a customer; Id is the conventional key.
 */
namespace LorveTix.Entities
{
    public class NgDpDomainReplacement
    {
        public int Id { get; set; }
        public string Customer { get; set; }
        public string FromDomain { get; set; }
        public string ToDomain { get; set; }
    }
}
