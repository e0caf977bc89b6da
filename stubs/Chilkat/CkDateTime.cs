// Stand-in for the Chilkat library's CkDateTime class (Chilkat is not served), written from the
// project's callers (006 Mail.EmailDate: Email.GetDt().GetAsDateTime(false)).
using System;

namespace Chilkat
{
    public class CkDateTime
    {
        private readonly DateTimeOffset value;

        internal CkDateTime(DateTimeOffset value)
        {
            this.value = value;
        }

        /// <summary>The moment as local time when <paramref name="local"/> is true, else as UTC.</summary>
        public DateTime GetAsDateTime(bool local) => local ? value.LocalDateTime : value.UtcDateTime;
    }
}
