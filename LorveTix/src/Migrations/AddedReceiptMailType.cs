/*
 * Adds a required integer ReceiptMailType column to MailBoxes on upgrade; downgrade drops it, so
 * values stored there are lost.
 */
namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddedReceiptMailType : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "ReceiptMailType", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "ReceiptMailType");
        }
    }
}
