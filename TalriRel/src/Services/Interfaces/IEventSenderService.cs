using System;
using System.Collections.Generic;

namespace TalriRel.Services.Interfaces
{
    /*
     * Implemented in TalriRel.Services (EventSenderService)
     * Currently used to create LegalNotification Receipt
     */
    public interface IEventSenderService
    {
        /// <summary>
        /// Get all legal notification events in given interval, limited depended on server atm. 100 max
        /// </summary>
        /// <returns></returns>
        List<NgDpEvent> GetLegalNotificationEvents(DateTime from, DateTime to, string organisationCvr, string customerAlias);

        /// <summary>
        /// Returns the event as a raw string, which NgDpEvent.FullEvent can hold.
        /// </summary>
        string GetEvent(string messageUuid, string organisationCvr, string customerAlias);
    }
}
