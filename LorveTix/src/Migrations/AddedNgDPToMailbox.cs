/*
 * Adds an optional contact-point text column to the mailboxes table, and Down drops it again.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedNgDPToMailbox : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "NgDpContactPoint", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "NgDpContactPoint");
        }
    }
}
