/*
 * Holds a mail type and its average SMTP size in mebibytes, both set once through the constructor.
 */
namespace DorneNia.Types
{
    public class AverageSmtpBytes
    {
        public string MailType { get; }
        public double SmtpBytesInMb { get; }

        public AverageSmtpBytes(string mailType, double smtpBytesInMb)
        {
            MailType = mailType;
            SmtpBytesInMb = smtpBytesInMb;
        }
    }
}
