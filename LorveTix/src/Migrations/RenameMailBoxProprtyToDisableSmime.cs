/*
 * Replaces the boolean CertificateMayNotBeUsed column on MailBoxes with a new boolean DisableSmime
 * column, and reverses the swap on rollback.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RenameMailBoxProprtyToDisableSmime : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "DisableSmime", c => c.Boolean(nullable: false));
            DropColumn("dbo.MailBoxes", "CertificateMayNotBeUsed");
        }
        
        public override void Down()
        {
            AddColumn("dbo.MailBoxes", "CertificateMayNotBeUsed", c => c.Boolean(nullable: false));
            // Down mirrors Up: it restores the old column before dropping the new one.
            DropColumn("dbo.MailBoxes", "DisableSmime");
        }
    }
}
