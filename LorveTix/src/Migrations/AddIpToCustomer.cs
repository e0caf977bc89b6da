/*
 * Adds a nullable NetworkInterfaceIpAddress string column to CustomerConfigurations; Down drops it
 * again.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddIpToCustomer : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.CustomerConfigurations", "NetworkInterfaceIpAddress", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            // Dropping the column discards any address already stored in it.
            DropColumn("dbo.CustomerConfigurations", "NetworkInterfaceIpAddress");
        }
    }
}
