/*
 * Holds a nullable time for each debug option, plus a maximum session length in minutes.
 */
namespace DorneNia.Types
{
    using System;

    public class DebugActivationTimes
    {
        public int MaxTimeForDebugSessionInMinutes { get; set; }
        public DateTime? DebugSaveMimeToDiskInCaseOfUnwrapSecurityInfoContainsTxt { get; set; }
        public DateTime? EboksRestSignatureSaveXmlForDebugging { get; set; }
        public DateTime? LogSecureMailsForDebug { get; set; }
        public DateTime? LogDebugForMailSubjectContaining { get; set; }
        public DateTime? MitdkDebugLogFolder { get; set; }
        public DateTime? NgDpDebugLogFolder { get; set; }

        /// <summary>
        /// Returns true as soon as any one of the six nullable times has a value;
        /// MaxTimeForDebugSessionInMinutes plays no part, and a time counts no matter how far back
        /// it lies.
        /// </summary>
        public bool AnyActive
        {
            get
            {
                if (DebugSaveMimeToDiskInCaseOfUnwrapSecurityInfoContainsTxt.HasValue
                    || EboksRestSignatureSaveXmlForDebugging.HasValue
                    || LogSecureMailsForDebug.HasValue
                    || LogDebugForMailSubjectContaining.HasValue
                    || MitdkDebugLogFolder.HasValue
                    || NgDpDebugLogFolder.HasValue) return true;
                return false;
            }
        }
    }
}
