/*
 * Migration dropping NgDpContactPoint from dbo.MailBoxes, restoring it on downgrade.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class RemoveNgDpFromMailBox : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.MailBoxes", "NgDpContactPoint");
        }

        public override void Down()
        {
            // Re-added as nullable; values dropped by Up are not recovered.
            AddColumn("dbo.MailBoxes", "NgDpContactPoint", c => c.String(maxLength: 4000));
        }
    }
}
