/*
 * Adds a nullable ForcedLabelAsSender string column of at most 4000 characters to two organisation
 * tables; Down drops both in reverse order.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddForcedLabelAsSender : DbMigration
    {
        public override void Up()
        {
            // Existing rows hold null here, since the column allows nulls and sets no default.
            AddColumn("dbo.NgDpOrganisations", "ForcedLabelAsSender", c => c.String(maxLength: 4000));
            AddColumn("dbo.MitdkOrganisationEntities", "ForcedLabelAsSender", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MitdkOrganisationEntities", "ForcedLabelAsSender");
            DropColumn("dbo.NgDpOrganisations", "ForcedLabelAsSender");
        }
    }
}
