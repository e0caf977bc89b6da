using System.ComponentModel.DataAnnotations;

namespace LorveTix.Entities
{
    /// <summary>
    /// One customer. The key is Alias; Id is a plain column.
    /// </summary>
    public class CustomerConfiguration
    {
        [Key]
        public string Alias { get; set; }

        public string Id { get; set; }
        public string Name { get; set; }
        public string AgreementNumber { get; set; }
        public string NetworkInterfaceIpAddress { get; set; }
        public string ContactName { get; set; }
        public string ContactEmail { get; set; }
        public string LogSubFolder { get; set; }
        public bool UpdateNotification { get; set; }
    }
}
