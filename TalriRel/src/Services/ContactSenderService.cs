/*
 * Looks up a CPR or CVR number as a contact through a REST GET request and reports whether that
 * contact has a registered mailbox subscription. The number is normalised and classified by its
 * length, then sent through the base class's SendGetRequest. The JSON reply is read dynamically to
 * check its match count before the single contact is mapped to a Contact model. Numbers are masked
 * with HideLast4ValuesInCpr in every log message and exception text.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using DorneNia.Container;
using DorneNia.Exceptions;
using DorneNia.Extensions;
using DorneNia.Logging;
using SyraVan.Certificates;
using BraraTor;
using TalriRel.Models;
using TalriRel.Services.Interfaces;
using Newtonsoft.Json;
using RestSharp;

namespace TalriRel.Services
{
    [Service(typeof(IContactSenderService))]
    public class ContactSenderService : BaseRestRequestSenderService, IContactSenderService
    {
        public ContactSenderService(IDataAccessCache dataAccessCache, ICertificateService certificateService, INgDpSenderLimitation limitationService) 
            : base(dataAccessCache, certificateService, limitationService)
        {
        }

        /// <summary>
        /// Returns true with the contact only for status REGISTERED. It returns false with null
        /// when no contact matches, and false with the contact when the subscription is missing or
        /// not registered.
        /// </summary>
        public (bool, Contact?) CheckContacts(string cprOrCvr, string organisationCvr, string customerAlias)
        {
            // Dashes are stripped, so "123456-7890" becomes "1234567890", which is 10 characters
            // and is treated as a CPR number.
            cprOrCvr=cprOrCvr.Trim().Replace("-", "");
            // Any other length is rejected here, before a request is sent.
            if (cprOrCvr.Length != 8 && cprOrCvr.Length != 10)
            {
                throw new IxnebexSystemException("NgDP: input is not a cpr or cvr value " + cprOrCvr.HideLast4ValuesInCpr());
            }
            // For example, an 8-digit value such as 12345678 produces the path
            // "/contacts/?cvrNumber=12345678".
            var cprOrCvrQuery = cprOrCvr.Length == 8 ? "cvr" : "cpr";
            var path = "/contacts/?"+ cprOrCvrQuery + "Number=" + cprOrCvr;
            var response = SendGetRequest(path, organisationCvr, customerAlias);
            var rawResponse = response.Content;
            try
            {
                dynamic contactResponse = JsonConvert.DeserializeObject(rawResponse)!;
                // Check if exactly one contact exists
                if ((int)contactResponse.totalElements == 0)
                {
                    LocalSerilogLogger.Information(customerAlias, "NgDP: can not lookup " + cprOrCvr.HideLast4ValuesInCpr()+" as a contact "+rawResponse.HideLast4ValuesInCpr());
                    return (false, null);
                }
                else if ((int)contactResponse.totalElements != 1)
                {
                    // This is thrown inside the try, so the catch below rethrows it unchanged.
                    throw new IxnebexSystemException("NgDP: Unexpected number of elements for cvr " + cprOrCvr.HideLast4ValuesInCpr() + ": " + rawResponse.HideLast4ValuesInCpr());
                }

                // Deserialize the first contact
                Contact contact = JsonConvert.DeserializeObject<Contact>(Convert.ToString(contactResponse.contacts.First))!;
                if (contact.MailboxSubscription == null)
                {
                    LocalSerilogLogger.Information(customerAlias, "NgDP: " + cprOrCvr.HideLast4ValuesInCpr() + " does not have a subscription " + rawResponse.HideLast4ValuesInCpr());
                    // The contact is still returned so the caller can inspect it despite the false
                    // result.
                    return (false, contact);
                }
                // The comparison is exact and case-sensitive, so "registered" counts as not
                // registered.
                if (contact.MailboxSubscription.PublicRegistrationStatus != "REGISTERED")
                {
                    LocalSerilogLogger.Information(customerAlias, "NgDP: " + cprOrCvr.HideLast4ValuesInCpr() + " does not have a subscription with status REGISTERED" +rawResponse.HideLast4ValuesInCpr());
                    return (false, contact);
                }
                return (true, contact);
            }
            catch (Exception e)
            {
                // IxnebexSystemException is rethrown unchanged so the count error keeps its own
                // message. Any other failure is wrapped with the masked number and response. The
                // response may be null there, hence the null-conditional.
                if (e is IxnebexSystemException)
                {
                    throw;
                }
                throw new IxnebexSystemException("Unexpected error checking " + cprOrCvr.HideLast4ValuesInCpr()+": "+rawResponse?.HideLast4ValuesInCpr(), null, e);
            }
        }
    }
}
