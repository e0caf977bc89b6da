// Stand-in for Microsoft.Exchange.WebServices.Data.EmailMessage of the EWS Managed API (not served).
// Exchange/EWS is not rebuilt: BraraTor only carries this type (RawMime.EwsMail, the Mail
// constructor's ewsMail argument) and calls no member of it, so the type has none.
namespace Microsoft.Exchange.WebServices.Data
{
    public class EmailMessage
    {
    }
}
