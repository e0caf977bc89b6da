using DorneNia;
using DorneNia.Validation;

namespace RentaRex.ViewModel.Dto
{
    /// <summary>
    /// One whitelisted mail address or domain. Sent over REST as it is, so its JSON is that of
    /// DorneNia.Types.MailGuardWhitelistItem.
    /// </summary>
    public class MailGuardWhitelistItemDto
    {
        public string MailAddressOrDomain { get; set; }

        /// <summary>
        /// The checks the server makes before saving, on the trimmed value; an empty string means
        /// no error. Only MailAddressOrDomain has rules.
        /// </summary>
        public string Validate(string propertyName)
        {
            if (propertyName == Reflect.Path<MailGuardWhitelistItemDto>(p => p.MailAddressOrDomain))
            {
                var value = MailAddressOrDomain?.Trim();
                if (string.IsNullOrWhiteSpace(value))
                {
                    return "Must be specified";
                }

                if (value.Contains("@") && !EmailValidation.IsValid(value))
                {
                    return "Not a valid mailaddress";
                }

                if (!value.Contains("@") && !EmailValidation.IsValid("abc@" + value))
                {
                    return "Not a valid domain";
                }
            }

            return string.Empty;
        }
    }
}
