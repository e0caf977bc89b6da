/*
 * Adds a UseInboundEwsInsteadOfSmtp boolean column to dbo.MailBoxes, and drops it on rollback.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddEwsToMailBox : DbMigration
    {
        public override void Up()
        {
            // The column is declared non-nullable, so it never stores NULL.
            AddColumn("dbo.MailBoxes", "UseInboundEwsInsteadOfSmtp", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "UseInboundEwsInsteadOfSmtp");
        }
    }
}
