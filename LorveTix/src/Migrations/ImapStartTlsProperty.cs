/*
 * Adds a required boolean ImapStartTls column to MailBoxes on upgrade and drops it, losing its
 * values, on downgrade.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ImapStartTlsProperty : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "ImapStartTls", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "ImapStartTls");
        }
    }
}
