/*
 * Adds an optional string column of up to 4000 characters to MailBoxes, so existing rows hold
 * null. Down drops the column and its values.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddEboksRestSignedListSysId : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "EboksRestSignedListSysId", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "EboksRestSignedListSysId");
        }
    }
}
