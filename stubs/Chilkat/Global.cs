// Stand-in for the Chilkat library's Global class (Chilkat is not served), written from the
// project's callers (002 ChilkatUtility.UnlockChilkat).
namespace Chilkat
{
    public class Global
    {
        public string LastErrorText { get; private set; } = "";

        /// <summary>
        /// The stand-in is no licensed product: the work is done by MimeKit and .NET, which need no
        /// unlock. So there is nothing to unlock, no code is checked or accepted, and the call reports
        /// that the classes are ready to use.
        /// </summary>
        public bool UnlockBundle(string unlockCode)
        {
            LastErrorText = "";
            return true;
        }
    }
}
