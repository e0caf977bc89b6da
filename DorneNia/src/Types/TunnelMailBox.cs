/*
 * Decides whether an address falls under a mailbox's domain once ValidFrom is reached, comparing
 * against Time.Now.
 */
using System;
using System.Linq;

namespace DorneNia.Types
{
    public class TunnelMailBox
    {
         public  string  Name { get; set; }
         public  string MailBoxDomaine { get; set; }
         public  string MailBox { get; set; }
         public  DateTime? ValidFrom { get; set; }

         public bool MailAddressMatchesDomainAndValidFromIsActive(string mailAdd)
         {
             
             // A ValidFrom later than now rejects every address; a null ValidFrom is always
             // active.
             if (ValidFrom.HasValue)
             {
                 if (ValidFrom.Value > Time.Now())
                 {
                     return false;
                 }
             }

             //handle domain parameter (not multiple dots)
             bool isWildChar = false;
             var domainWithoutStuff = MailBoxDomaine.Trim();
             if (domainWithoutStuff.StartsWith("*."))
             {
                 domainWithoutStuff = domainWithoutStuff.Substring(1);
                 if (domainWithoutStuff.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries).Length != 2)
                 {
                     return false;
                 }
                 isWildChar = true;
             }
             // Without the "*." form, a leading dot or any other asterisk rejects the entry;
             // otherwise the mail domain must equal it, ignoring case.
             if ((domainWithoutStuff.StartsWith(".") && !isWildChar) || domainWithoutStuff.Contains("*"))
             {
                 return false;
             }

         
             var mailDomain = mailAdd.Split('@').Last().Trim();
             if (isWildChar)
             {
                 return mailDomain.EndsWith(domainWithoutStuff,StringComparison.InvariantCultureIgnoreCase);
             }
             return mailDomain.Equals(domainWithoutStuff, StringComparison.InvariantCultureIgnoreCase);
         }
    }
}
