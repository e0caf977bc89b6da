/*
 * Joins strings with a separator: ["a","b","c"] with "," gives "a,b,c", and an empty sequence
 * gives "".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DorneNia.Extensions
{
    public static class EnumerableExtensions
    {
        public static string JoinToString(this IEnumerable<string> enumerable, string seperator)
        {
            // Materializing once means a lazy source is enumerated only a single time.
            List<string> list = enumerable.ToList();
            if (!list.Any()) return String.Empty;

            StringBuilder sb = new StringBuilder();
            sb.Append(list.First());

            foreach (string str in list.Skip(1))
            {
                sb.Append(seperator + str);
            }

            return sb.ToString();
        }
    }
}
