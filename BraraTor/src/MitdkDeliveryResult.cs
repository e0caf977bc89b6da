/*
 * Summarises a Mitdk delivery for one message id with counts and error flags for memos, NemSMS and
 * signing, plus a per-item result list that starts null.
 */
using DorneNia.Extensions;
using System.Collections.Generic;

namespace BraraTor
{
    public class MitdkDeliveryResult
    {
        public string MessageId { get; set; }
       
        public int MemoCount { get; set; }
        public bool MemoErrors { get; set; }
        public int NemSmsCount { get; set; }
        public bool NemSmsErrors { get; set; }
        public int SigningCount { get; set; }
        public bool SigningErrors { get; set; }
        
        public List<MitdkDeliveryItemResult> MitdkDeliveryItemResults { get; set; }

        public MitdkDeliveryResult()
        {
        }
    }
}
