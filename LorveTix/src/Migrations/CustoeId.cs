/*
 * Adds a string Id column to CustomerConfigurations, fills it from existing rows, and drops it on
 * rollback.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CustoeId : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.CustomerConfigurations", "Id", c => c.String(maxLength: 4000));

            // Rows whose Alias is not 'default' reuse their Alias as their Id.
            Sql("Update CustomerConfigurations set Id=Alias where Alias!='default'");
            // The GUID is produced once, while this SQL is built, so every row with Alias
            // 'default' gets the same hyphenated value.
            Sql($"Update CustomerConfigurations set Id='{Guid.NewGuid():D}' where Alias='default'");
        }
        
        public override void Down()
        {
            DropColumn("dbo.CustomerConfigurations", "Id");
        }
    }
}
