/*
 * Adds a required IsPrivate flag to NgDpOrganisations, then marks organisations with exactly one
 * contact point as private; downgrade drops the flag.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddPrivate : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.NgDpOrganisations", "IsPrivate", c => c.Boolean(nullable: false));
            // Runs after AddColumn because it writes the new column.
            Sql("Update NgDpOrganisations set IsPrivate=1 where Cvr in (Select NgDpOrganisation_Cvr FROM NgDpContactPoints Group By NgDpOrganisation_Cvr Having count(NgDpOrganisation_Cvr)=1)");
        }
        
        public override void Down()
        {
            DropColumn("dbo.NgDpOrganisations", "IsPrivate");
        }
    }
}
