/*
 * Adds an optional MailAddress text column, up to 4000 characters, to MailBoxes; downgrade drops
 * it along with its values.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class NewMailAddressField : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "MailAddress", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "MailAddress");
        }
    }
}
