/*
 * Holds an organisation's CVR, name, API keys, forced sender label, a list of ContactPoint entries
 * and an IsPrivate flag, with no logic.
 */
using System.Collections.Generic;

namespace DorneNia.Types
{
    public class NgDpOrganisation
    {
        public string ForcedLabelAsSender { get; set; }
        public string Cvr { get; set; }
        public string Name { get; set; }
        public string SenderSystemApiKey { get; set; }
        public string ReceiverSystemApiKey { get; set; }
        public List<ContactPoint> ContactPoints { get;  set; }

        public bool IsPrivate { get; set; }
    }
}
