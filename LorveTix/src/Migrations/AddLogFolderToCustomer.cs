/*
 * Adds a LogSubFolder string column of at most 4000 characters to CustomerConfigurations on
 * upgrade, and drops it on downgrade.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddLogFolderToCustomer : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.CustomerConfigurations", "LogSubFolder", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            // Rolling back discards every stored folder value.
            DropColumn("dbo.CustomerConfigurations", "LogSubFolder");
        }
    }
}
