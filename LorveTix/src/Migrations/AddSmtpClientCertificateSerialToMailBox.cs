/*
 * Adds the SmtpClientCertificateSerial string column to dbo.MailBoxes, and removes it on rollback.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddSmtpClientCertificateSerialToMailBox : DbMigration
    {
        public override void Up()
        {
            // Values may be up to 4000 characters long.
            AddColumn("dbo.MailBoxes", "SmtpClientCertificateSerial", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "SmtpClientCertificateSerial");
        }
    }
}
