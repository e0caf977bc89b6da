/*
 * Builds the HTML body of an update notice. The body may open with a sentence saying the update
 * has happened or is scheduled. Then comes one paragraph and bullet list for each item in
 * VersionInformation.
 */
using DorneNia.Extensions;
using System;
using System.Linq;

namespace DorneNia.AutoUpdate
{
    public class UpdateNotification
    {
        public DateTime? ReleaseDateTime { get; set; }
        public string PreviousVersion { get; set; }
        public string NewVersion { get; set; }
        public VersionInformation VersionInformation { get; set; }

        public string CreateHtml(bool includeDescription, bool onlyScheduled)
        {
            string htmlTemplate =
 @"<html>
<body>
<div>
{0}
</div>
</body>
</html>";
            string htmlVersionSection =
 @"<p>{0}</p>
<ul>
{1}
</ul>";
            string htmlVersionInfoLine =
 @"<li><span>{0}</span></li>";
            // If VersionInformation or VersionInfos is null, release is null and the concatenation
            // below treats it as empty. A null Infos list on any item makes Select throw.
            string release = VersionInformation?.VersionInfos?.Select(v =>
                string.Format(htmlVersionSection, v.Version, v.Infos.Select(i => string.Format(htmlVersionInfoLine, i)).JoinToString(Environment.NewLine))
            ).JoinToString(Environment.NewLine);
            string theThing;
            if (!onlyScheduled)
            {
                theThing = "The IXNEBEX has been updated to version " + NewVersion + " (previous version was " + PreviousVersion + ")";
            }
            else
            {
                // The "u" format writes yyyy-MM-dd HH:mm:ssZ, the same pattern that
                // ExtractReleaseDate parses. A null ReleaseDateTime leaves an empty gap in the
                // sentence.
                theThing = "The IXNEBEX is scheduled to be updated " + ReleaseDateTime?.ToString("u") + ". The IXNEBEX will be updated to version " +
                           NewVersion + " (current version is " + PreviousVersion + ")";
            }
            // When includeDescription is false, onlyScheduled has no effect on the output.
            string bodyE = includeDescription ? "<p>" + theThing + "</p>" : "";
            return string.Format(htmlTemplate, bodyE + release);
        }
    }
}
