/*
 * Display name, unresolved flag and URI of a location.
 */
namespace DorneNia.Types
{
    public class Location
    {
        public string DisplayName { get; set; }
        public bool Unresolved { get; set; }
        public string LocationUri { get; set; }

        /// <summary>
        /// Formats as, for example, "[DisplayName:Room,Unresolved=False,LocationUri=]", where a
        /// null URI prints as empty.
        /// </summary>
        public override string ToString()
        {
            return $"[DisplayName:{DisplayName},Unresolved={Unresolved},LocationUri={LocationUri}]";
        }
    }
}
