/*
 * Adds an optional Name column to both the organisation and contact-point tables. Down removes
 * them in the opposite order to Up.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class NgDpUpdated : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.NgDpOrganisations", "Name", c => c.String(maxLength: 4000));
            AddColumn("dbo.NgDpContactPoints", "Name", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.NgDpContactPoints", "Name");
            DropColumn("dbo.NgDpOrganisations", "Name");
        }
    }
}
