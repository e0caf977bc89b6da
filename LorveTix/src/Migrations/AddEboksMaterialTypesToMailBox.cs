/*
 * Adds the EboksMaterialTypes string column to dbo.MailBoxes, and removes it again when the
 * migration is rolled back.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddEboksMaterialTypesToMailBox : DbMigration
    {
        public override void Up()
        {
            // Values are capped at 4000 characters.
            AddColumn("dbo.MailBoxes", "EboksMaterialTypes", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "EboksMaterialTypes");
        }
    }
}
