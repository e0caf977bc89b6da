/*
 * Adds the RelayMailAddress string column to dbo.RedistributionActions, and drops it when the
 * migration is rolled back.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddRelayAddressToRedistributionAction : DbMigration
    {
        public override void Up()
        {
            // The column holds up to 4000 characters.
            AddColumn("dbo.RedistributionActions", "RelayMailAddress", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.RedistributionActions", "RelayMailAddress");
        }
    }
}
