/*
 * Adds the EboksRestPublicRegisterSysId string column to dbo.MailBoxes, and Down drops it again,
 * losing any stored values.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddPublicEboksRegisterSysidToMailbox : DbMigration
    {
        public override void Up()
        {
            // Values are limited to 4000 characters.
            AddColumn("dbo.MailBoxes", "EboksRestPublicRegisterSysId", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "EboksRestPublicRegisterSysId");
        }
    }
}
