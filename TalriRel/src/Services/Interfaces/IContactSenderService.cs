using TalriRel.Models;

namespace TalriRel.Services.Interfaces
{
    /*
     * Implemented in TalriRel.Services (ContactSenderService)
     */
    public interface IContactSenderService
    {
        /*
         * Contacts https://prod.metadata-dlr.digital.post.dk/#/
         * Check if a recipient has registrered for receiving digital post.
         *
         * Params:
         * cprOrCvr Recipents cpr or cvr.
         * organisation Senders cvr
         *
         * Returns:
         * Boolean depended if recipient has registrered for receivng digital post
         * Contact object containing user groups
         */
        (bool, Contact) CheckContacts(string cprOrCvr, string organisationCvr, string customerAlias);
    }
}
