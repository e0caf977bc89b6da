/*
 * Adds a non-null boolean VisibleInAddIn column to MailBoxes. Because its default is true, every
 * existing mailbox is visible once Up has run.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class VisibleInAddIn : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "VisibleInAddIn", c => c.Boolean(nullable: false, defaultValue: true));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "VisibleInAddIn");
        }
    }
}
