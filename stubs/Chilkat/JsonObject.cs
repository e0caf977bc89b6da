// Stand-in for the Chilkat library's JsonObject class (Chilkat is not served), written from the
// project's callers: a flat set of string members, used as the search criteria of CertStore.FindCert.
using System.Collections.Generic;

namespace Chilkat
{
    public class JsonObject
    {
        private readonly Dictionary<string, string> members = new Dictionary<string, string>();

        /// <summary>Sets the string member, adding it when absent.</summary>
        public bool UpdateString(string name, string value)
        {
            members[name] = value;
            return true;
        }

        internal IReadOnlyDictionary<string, string> Members => members;
    }
}
