/*
 * Adds three optional string columns to MailBoxes, each up to 4000 characters, so existing
 * mailboxes hold null in each of them.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddImapAndSmtpPropertiesToMailbox : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "SmtpDomain", c => c.String(maxLength: 4000));
            AddColumn("dbo.MailBoxes", "ImapAuth", c => c.String(maxLength: 4000));
            AddColumn("dbo.MailBoxes", "ImapDomain", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            // Down drops the columns in the reverse order of Up. The columns do not depend on each
            // other, so this order only mirrors Up.
            DropColumn("dbo.MailBoxes", "ImapDomain");
            DropColumn("dbo.MailBoxes", "ImapAuth");
            DropColumn("dbo.MailBoxes", "SmtpDomain");
        }
    }
}
