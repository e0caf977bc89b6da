/*
 * Adds two non-nullable integer columns, ErrorReceiptMailRecipient and
 * SuccessReceiptMailRecipient, to MailBoxes, and removes both on rollback.
 */
namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddReceiptMailRecipientToMailBox : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "ErrorReceiptMailRecipient", c => c.Int(nullable: false));
            AddColumn("dbo.MailBoxes", "SuccessReceiptMailRecipient", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            // The columns are dropped in the reverse order of their creation in Up.
            DropColumn("dbo.MailBoxes", "SuccessReceiptMailRecipient");
            DropColumn("dbo.MailBoxes", "ErrorReceiptMailRecipient");
        }
    }
}
