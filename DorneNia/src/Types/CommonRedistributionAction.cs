/*
 * Describes one redistribution action: source and target mailbox folders, a relay address, a
 * priority, read-only and encrypted-only filters, and up to four header field and filter pairs.
 */
using System;
using System.Collections.Generic;

namespace DorneNia.Types
{
    using DorneNia.EnumTypes;

    public class CommonRedistributionAction
    {
        public string Name { get; set; }
        public RedistributionActionType Action { get; set; }
        public string FromMailBox { get; set; }
        public string FromMailBoxFolder { get; set; }
        public string RelayMailAddress { get; set; }
        public string ToMailBox { get; set; }
        public string ToMailBoxFolder { get; set; }
        public int Priority { get; set; }
        public bool ReadMailsOnly { get; set; }
        public bool EncryptedMailsOnly { get; set; }
        /// <summary>
        /// Each HeaderFieldN is paired with the HeaderFieldNFilter of the same number in
        /// GetAllHeaderFieldsAndFilters.
        /// </summary>
        public string HeaderField1 { get; set; }
        public string HeaderField1Filter { get; set; }
        public string HeaderField2 { get; set; }
        public string HeaderField2Filter { get; set; }
        public string HeaderField3 { get; set; }
        public string HeaderField3Filter { get; set; }
        public string HeaderField4 { get; set; }
        public string HeaderField4Filter { get; set; }

        /// <summary>
        /// Always returns four tuples in slot order 1 to 4, including slots whose field or filter
        /// is null, so callers that want only the set pairs must skip the rest.
        /// </summary>
        public List<Tuple<string, string>> GetAllHeaderFieldsAndFilters()
        {
            return new List<Tuple<string, string>>
            {
                Tuple.Create(HeaderField1,HeaderField1Filter),
                Tuple.Create(HeaderField2,HeaderField2Filter),
                Tuple.Create(HeaderField3,HeaderField3Filter),
                Tuple.Create(HeaderField4,HeaderField4Filter)
            };
        }
    }
}
