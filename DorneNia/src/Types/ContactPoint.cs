/*
 * A contact point with an id, a secure mailbox address, a name, activity and visibility flags, and
 * the list of groups it belongs to.
 */
namespace DorneNia.Types
{
    using System.Collections.Generic;

    public class ContactPoint
    {
        public string ContactPointId { get; set; }
        public string SecureMailBoxMailAddress { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
        public bool IsVisible { get; set; }
        public bool ActiveInIxnebex { get; set; }
        public List<ContactGroup> ContactGroups { get; set; }
    }
}
