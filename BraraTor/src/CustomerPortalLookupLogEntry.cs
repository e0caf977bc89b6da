/*
 * Data record of one lookup, giving customer, handling time and lookup type, with no behavior.
 */
using System;

namespace BraraTor
{
    public class CustomerPortalLookupLogEntry
    {
        public string CustomerAlias { get; set; }
        public string CustomerId { get; set; }
        public DateTime HandledDate { get; set; }
        public string LookupType { get; set; }
    }
}
