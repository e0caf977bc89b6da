/*
 * Customer record with identity, contact and log settings; one shared character set drives both
 * the file-safe name and the log subfolder check.
 */
namespace DorneNia.Types
{
    public class Customer
    {
        /// <summary>
        /// Characters barred from file names; the space is replaced in names but allowed in log
        /// subfolder names.
        /// </summary>
        private const string replacecharacters = "#%&{}\\<>*?/$!'\":@+`|= ";
        public string Alias { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string AgreementNumber { get; set; }
        public string NetworkInterfaceIpAddress { get; set; }
        public string ContactName { get; set; }
        public string ContactEmail { get; set; }
        public string LogSubFolder { get; set; }
        public bool DisabledInMemory { get; set; }
        public string DisableInMemoryReason { get; set; }
        public bool UpdateNotification { get; set; }

        /// <summary>
        /// Used in filenames etc.
        /// </summary>
        public string NameForFilePart
        {
            get
            {
                // A blank or whitespace Name falls back to Alias unchanged, which may itself be
                // null.
                if (string.IsNullOrWhiteSpace(Name))
                {
                    return Alias;
                }
                else
                {
                    var fpName = Name;
                    // Each listed character becomes an underscore, so "A/S Foo" becomes "A_S_Foo".
                    foreach (var c in replacecharacters.ToCharArray())
                    {
                        fpName = fpName?.Replace(c, '_');
                    }

                    return fpName;
                }
            }
        }

        public static bool ValidateLogSubFolder(string foldername)
        {
            if (string.IsNullOrWhiteSpace(foldername))
            {
                return true;
            }

            foreach(var c in replacecharacters.ToCharArray())
            {
                // An empty or whitespace name counts as valid; otherwise any listed character
                // except space fails the check, so "logs/a" fails while "my logs" passes.
                if(c!=' ' && foldername.Contains(c.ToString()))
                    return false;
            }

            return true;
        }
    }
}
