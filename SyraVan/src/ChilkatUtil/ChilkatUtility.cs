using System;

namespace SyraVan.ChilkatUtil
{
    /// <summary>
    /// Does the Chilkat unlock in order to isolate the code in one location
    /// </summary>
    public class ChilkatUtility
    {
        public static void UnlockChilkat()
        {
            var glob = new Chilkat.Global();
            if (!glob.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE"))
            {
                throw new Exception(glob.LastErrorText);
            }
        }
    }
}
