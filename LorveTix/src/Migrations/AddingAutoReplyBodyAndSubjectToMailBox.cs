/*
 * Adds two optional text columns for the inbound auto-reply subject prefix and body, each capped
 * at 4000 characters, to MailBoxes; Down removes both.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddingAutoReplyBodyAndSubjectToMailBox : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "InboundAutoReplySubjectPrefix", c => c.String(maxLength: 4000));
            AddColumn("dbo.MailBoxes", "InboundAutoReplyBody", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            // Columns are dropped in reverse order of their creation in Up.
            DropColumn("dbo.MailBoxes", "InboundAutoReplyBody");
            DropColumn("dbo.MailBoxes", "InboundAutoReplySubjectPrefix");
        }
    }
}
