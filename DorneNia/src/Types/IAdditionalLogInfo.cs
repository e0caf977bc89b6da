/*
 * Declares access to additional log info items, the item to update, and averaged SMTP byte data.
 */
using System.Collections.Generic;

namespace DorneNia.Types
{
    public interface IAdditionalLogInfo
    {
        List<AdditionalLogInfoItem> AdditionalLogInfoItems { get; }
        AdditionalLogInfoItem GetLogInfoItemToUpdate();
        List<AverageSmtpBytes> GetLogData();
    }
}
