/*
 * Adds a required boolean InboundAutoReply column to MailBoxes on upgrade and removes it, with its
 * stored values, on downgrade.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddInboundAutoReplyToMailbox : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "InboundAutoReply", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "InboundAutoReply");
        }
    }
}
