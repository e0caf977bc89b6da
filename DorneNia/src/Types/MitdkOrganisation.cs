/*
 * Data shapes for an organisation, its contact points and the contact groups they belong to. The
 * organisation lists contact points, each contact point lists groups, and a group can point to a
 * Parent group. There are no methods.
 */
using System.Collections.Generic;

namespace DorneNia.Types
{
    public class MitdkContactGroup
    {
        /// <summary>
        /// Nullable, so an unset visibility is distinct from false.
        /// </summary>
        public bool? Visible { get; set; }
        public string Name { get; set; }
        public MitdkContactGroup Parent { get; set; }
    }

    /// <summary>
    /// Active, IsVisible and ActiveInIxnebex are separate flags, each kept on its own.
    /// </summary>
    public class MitdkContactPoint
    {    
        public string ContactPointId { get; set; }
        public string SecureMailBoxMailAddress { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
        public bool IsVisible { get; set; }
        public bool ActiveInIxnebex { get; set; }
        public List<MitdkContactGroup> ContactGroups { get; set; }
    }

    public class MitdkOrganisation
    {
        public string ForcedLabelAsSender { get; set; }
        public string Cvr { get; set; }
        public string Name { get; set; }
        public string SenderSystemApiKey { get; set; }
        public string ReceiverSystemApiKey { get; set; }
        public List<MitdkContactPoint> ContactPoints { get;  set; } 
    }
}
