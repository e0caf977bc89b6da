using DorneNia.Validation;

namespace BraraTor
{
    /// <summary>
    /// Extension form of EmailValidation.IsValid, as the mail code calls it on address strings.
    /// </summary>
    public static class MailAddressValidationExtensions
    {
        public static bool IsValid(this string mailAddress)
        {
            return EmailValidation.IsValid(mailAddress);
        }
    }
}
