/*
 * Adds a required integer SaveOutboundEmailInSentItems column to MailBoxes; Down drops it,
 * discarding stored values.
 */
namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class UpdateMailboxWithSaveToSendItems : DbMigration
    {
        public override void Up()
        {
            // An int column rather than a boolean can hold more than two settings.
            AddColumn("dbo.MailBoxes", "SaveOutboundEmailInSentItems", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "SaveOutboundEmailInSentItems");
        }
    }
}
