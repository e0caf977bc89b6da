namespace DorneNia.Validation
{
    using System.Text.RegularExpressions;

    public static class EmailValidation
    {
        // the mail pattern matches only for mail with domain  [al-zA-Z][al-zA-z]* allowing for domain with same char: xxxxx@de.de
        public const string MailPattern = @"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|([-a-zÖÄÜÉöäüéÆØÅæøå0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)@[a-zÖÄÜÉöäüéÆØÅæøå0-9][\w\.-]*[a-zÖÄÜÉöäüéÆØÅæøå0-9]*\.[a-z][a-z]*[a-z]$";

        public static bool IsValid(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            // IgnoreCase lets the lower-case character classes accept upper-case letters too.
            var mailRegex = new Regex(MailPattern, RegexOptions.IgnoreCase);

            return mailRegex.IsMatch(email);
        }
    }
}
