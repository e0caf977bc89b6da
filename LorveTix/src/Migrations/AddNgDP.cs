/*
 * Creates a table of organisations and a table of their contact points, linked by a composite
 * foreign key, and removes both again. Up builds the parent table first because the child's
 * foreign key refers to it. Down undoes each child-side step before dropping the parent.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddNgDP : DbMigration
    {
        public override void Up()
        {
            // Rows are keyed by the pair Cvr and Customer, so one Cvr may recur under different
            // Customer values.
            CreateTable(
                "dbo.NgDpOrganisations",
                c => new
                    {
                        Cvr = c.String(nullable: false, maxLength: 4000),
                        Customer = c.String(nullable: false, maxLength: 4000),
                        ShintoId = c.String(maxLength: 4000),
                        GcpId = c.String(maxLength: 4000),
                        OrganisationBranchesJson = c.String(maxLength: 4000),
                    })
                .PrimaryKey(t => new { t.Cvr, t.Customer });
            
            // Both foreign-key columns are nullable, so a contact point may exist without an
            // organisation. The index covers the same column pair as the foreign key.
            CreateTable(
                "dbo.NgDpContactPoints",
                c => new
                    {
                        ContactPointId = c.String(nullable: false, maxLength: 4000),
                        ContactPointJson = c.String(maxLength: 4000),
                        NgDpOrganisation_Cvr = c.String(maxLength: 4000),
                        NgDpOrganisation_Customer = c.String(maxLength: 4000),
                    })
                .PrimaryKey(t => t.ContactPointId)
                .ForeignKey("dbo.NgDpOrganisations", t => new { t.NgDpOrganisation_Cvr, t.NgDpOrganisation_Customer })
                .Index(t => new { t.NgDpOrganisation_Cvr, t.NgDpOrganisation_Customer });
        }
        
        public override void Down()
        {
            DropIndex("dbo.NgDpContactPoints", new[] { "NgDpOrganisation_Cvr", "NgDpOrganisation_Customer" });
            DropForeignKey("dbo.NgDpContactPoints", new[] { "NgDpOrganisation_Cvr", "NgDpOrganisation_Customer" }, "dbo.NgDpOrganisations");
            DropTable("dbo.NgDpContactPoints");
            DropTable("dbo.NgDpOrganisations");
        }
    }
}
