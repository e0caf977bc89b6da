/*
 * Creates a customer table keyed by Alias and seeds it with a 'default' row, the same value
 * AddCustomer writes into the Customer column of existing rows. Down drops the table together with
 * its rows.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddCustomerTable : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.CustomerConfigurations",
                c => new
                    {
                        Alias = c.String(nullable: false, maxLength: 4000),
                        Name = c.String(maxLength: 4000),
                    })
                .PrimaryKey(t => t.Alias);
            Sql(@"INSERT INTO CustomerConfigurations (Alias,Name) VALUES ('default','default')");
        }
        
        public override void Down()
        {
            DropTable("dbo.CustomerConfigurations");
        }
    }
}
