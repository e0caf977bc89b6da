/*
 * Summarises an NgDp delivery for one message id with memo and NemSMS counts and error flags, plus
 * a per-item result list that starts null.
 */
using DorneNia.Extensions;
using System.Collections.Generic;

namespace BraraTor
{
    public class NgDpDeliveryResult
    {
        public string MessageId { get; set; }
       
        public int MemoCount { get; set; }
        public bool MemoErrors { get; set; }
        public int NemSmsCount { get; set; }
        public bool NemSmsErrors { get; set; }
        
        public List<NgDpDeliveryItemResult> NgDpDeliveryItemResults { get; set; }

        public NgDpDeliveryResult()
        {
        }
    }
}
