/*
 * Base for IMail. It is disposable and exposes one mail's EWS message, Graph message, Chilkat
 * MIME, numeric id and alias, plus a header filter check.
 */
using System;
using Chilkat;
using DorneNia.Types;
using Microsoft.Exchange.WebServices.Data;

namespace BraraTor
{
    public interface IRawMime : IDisposable
    {        
        EmailMessage EwsMail { get; }
        GraphMessage GraphMessage { get; }
        string CustomerAlias { get; }
        uint MsgId { get; }
        Mime Mime { get; }
        bool CheckHeader(String headerName, String headerFilter);

    }
}
