/*
 * Renames two MailBoxes string columns in three steps: add each new column, copy every row's value
 * across with SQL, then drop the old column. Down runs the same three steps in the other
 * direction, so an upgrade followed by a rollback keeps the stored values.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RenamedMailboxProperties : DbMigration
    {
        public override void Up()
        {
            // Both new columns must exist before the UPDATE statements below can write to them.
            AddColumn("dbo.MailBoxes", "SmtpClientCertificateThumbprint", c => c.String(maxLength: 4000));
            AddColumn("dbo.MailBoxes", "EboksRestAlternativeCertRfc822NameOrThumbprint", c => c.String(maxLength: 4000));

            // These updates have no WHERE clause, so every row is copied, nulls included.
            Sql("Update MailBoxes set SmtpClientCertificateThumbprint=SmtpClientCertificateSerial");
            Sql("Update MailBoxes set EboksRestAlternativeCertRfc822NameOrThumbprint=EboksRestAlternativeCetrificateRfc822Name");

            // The old columns are dropped only after their values have been copied; dropping them
            // first would lose the data.
            DropColumn("dbo.MailBoxes", "SmtpClientCertificateSerial");
            DropColumn("dbo.MailBoxes", "EboksRestAlternativeCetrificateRfc822Name");
        }
        
        public override void Down()
        {
            AddColumn("dbo.MailBoxes", "EboksRestAlternativeCetrificateRfc822Name", c => c.String(maxLength: 4000));
            AddColumn("dbo.MailBoxes", "SmtpClientCertificateSerial", c => c.String(maxLength: 4000));

            // Values are copied back before the newer columns are dropped, so rollback keeps the
            // data.
            Sql("Update MailBoxes set SmtpClientCertificateSerial=SmtpClientCertificateThumbprint");
            Sql("Update MailBoxes set EboksRestAlternativeCetrificateRfc822Name=EboksRestAlternativeCertRfc822NameOrThumbprint");

            DropColumn("dbo.MailBoxes", "EboksRestAlternativeCertRfc822NameOrThumbprint");
            DropColumn("dbo.MailBoxes", "SmtpClientCertificateThumbprint");
        }
    }
}
