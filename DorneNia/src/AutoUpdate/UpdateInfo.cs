/*
 * Holds one package entry read from the update feed, plus a sort key derived from its version.
 */
using System;
using System.Text.RegularExpressions;

namespace DorneNia.AutoUpdate
{
    public class UpdateInfo
    {
        public String Version { get; set; }

        public String ZipPackageUrl { get; set; }

        public string IntendedFor { get; set; }

        public string OrderIndex
        {
            get
            {
                // The dots are unescaped and match any character, so "1-2-3-4" also parses; a null
                // Version makes Regex.Match throw.
                var versionNumberRegex = new Regex(@"(\d+).(\d+).(\d+).(\d+)");

                var match = versionNumberRegex.Match(Version);
                if (!match.Success)
                {
                    throw new Exception(string.Format("Unable to handle the version {0}", Version));
                }

                var majorVersion = int.Parse(match.Groups[1].Value);
                var minorVersion = int.Parse(match.Groups[2].Value);
                var buildNumber = int.Parse(match.Groups[3].Value);
                var revision = int.Parse(match.Groups[4].Value);

                return majorVersion.ToString("D7") + "." + minorVersion.ToString("D7") + "." + buildNumber.ToString("D7") + "." + revision.ToString("D7");
            }
        }

        public DateTime? ReleaseDateTime { get; set; }

        public uint? NotificationMinutesBeforeRelease { get; set; }
    }
}
