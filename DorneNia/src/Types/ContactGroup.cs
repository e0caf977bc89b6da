/*
 * A named group with an optional visibility flag, whose Parent link lets groups nest.
 */
namespace DorneNia.Types
{
    public class ContactGroup
    {
        public bool? Visible { get; set; }
        public string Name { get; set; }
        public ContactGroup Parent { get; set; }
    }
}
