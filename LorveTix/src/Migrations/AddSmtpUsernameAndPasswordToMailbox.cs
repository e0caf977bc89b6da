/*
 * Adds nullable SmtpUsername and SmtpPasswordToMailAccount string columns to MailBoxes, up to 4000
 * characters each, so existing mailboxes start with both set to null.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddSmtpUsernameAndPasswordToMailbox : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "SmtpUsername", c => c.String(maxLength: 4000));
            AddColumn("dbo.MailBoxes", "SmtpPasswordToMailAccount", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            // This reverses Up, and dropping the columns loses any values stored in them.
            DropColumn("dbo.MailBoxes", "SmtpPasswordToMailAccount");
            DropColumn("dbo.MailBoxes", "SmtpUsername");
        }
    }
}
