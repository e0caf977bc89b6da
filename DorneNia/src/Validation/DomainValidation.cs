namespace DorneNia.Validation
{
    using System.Text.RegularExpressions;

    public static class DomainValidation
    {
        public static bool IsValid(string domain)
        {
            // Null, empty and whitespace-only input are rejected before the regex runs.
            if (string.IsNullOrWhiteSpace(domain))
            {
                return false;
            }

            // The pattern is anchored at both ends, so the whole
            // string must match. A new Regex is built on every call.
            var domainRegex = new Regex(@"^[a-z0-9][\w\.-]*[a-z0-9]*\.[a-z][a-z\.]*[a-z]$", RegexOptions.IgnoreCase);

            return domainRegex.IsMatch(domain);
        }
    }
}
