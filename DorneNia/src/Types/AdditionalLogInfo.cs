/*
 * Collects per-mail log entries, each tagged with a mail type, and later averages the recorded
 * SMTP sizes of the successfully updated entries for each type.
 */
namespace DorneNia.Types
{
    using System.Collections.Generic;
    using System.Linq;

    public class AdditionalLogInfoItem
    {
        public AdditionalLogInfoItem(string mailType)
        {
            MailType = mailType;
        }

        public string MailType { get; set; }
        public int? SmtpMailSizeInBytes { get; set; }
        public bool? LogItemUpdatedSuccesful { get; set; }
    }

    public class AdditionalLogInfo : IAdditionalLogInfo
    {
        public AdditionalLogInfo()
        {
            AdditionalLogInfoItems = new List<AdditionalLogInfoItem>();
        }

        public List<AdditionalLogInfoItem> AdditionalLogInfoItems { get; }

        /// <summary>
        /// An entry counts as pending while LogItemUpdatedSuccesful is null; the last pending entry
        /// is returned, or null if there is none.
        /// </summary>
        public AdditionalLogInfoItem GetLogInfoItemToUpdate()
        {
            return AdditionalLogInfoItems.LastOrDefault(a => !a.LogItemUpdatedSuccesful.HasValue);
        }

        /// <summary>
        /// Invokes the logdata for mails that has been handled succesful
        /// </summary>
        /// <returns></returns>
        public List<AverageSmtpBytes> GetLogData()
        {
            // Only entries marked true that also have a size are grouped by mail type, and each
            // group's total bytes are divided by its count times 1048576, so sizes of 1048576 and
            // 3145728 bytes give 2.0.
            return AdditionalLogInfoItems.Where(a => a.LogItemUpdatedSuccesful == true && a.SmtpMailSizeInBytes.HasValue)
                .GroupBy(a => a.MailType).Select(g => new AverageSmtpBytes(g.Key, (double)g.Sum(a => a.SmtpMailSizeInBytes.Value) / (g.Count() * 1024 * 1024))).ToList();
        }
    }

}
