/*
 * Adds three string columns, AgreementNumber, ContactName and ContactEmail, to
 * dbo.CustomerConfigurations, and Down drops the same three.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedCustomerFields : DbMigration
    {
        public override void Up()
        {
            // Each column is a string of at most 4000 characters.
            AddColumn("dbo.CustomerConfigurations", "AgreementNumber", c => c.String(maxLength: 4000));
            AddColumn("dbo.CustomerConfigurations", "ContactName", c => c.String(maxLength: 4000));
            AddColumn("dbo.CustomerConfigurations", "ContactEmail", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            // Drops the columns in the reverse order of Up, discarding their data.
            DropColumn("dbo.CustomerConfigurations", "ContactEmail");
            DropColumn("dbo.CustomerConfigurations", "ContactName");
            DropColumn("dbo.CustomerConfigurations", "AgreementNumber");
        }
    }
}
