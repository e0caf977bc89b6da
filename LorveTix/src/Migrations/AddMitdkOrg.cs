/*
 * Up creates two tables. The first holds organisations keyed by the pair Cvr and Customer. The
 * second holds contact points, and each one refers to an organisation through a composite foreign
 * key made of those same two columns. Down removes the key, the index and the tables in reverse
 * dependency order.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddMitdkOrg : DbMigration
    {
        public override void Up()
        {
            // Neither Cvr nor Customer may be null because together they form the primary key; the
            // remaining columns are optional.
            CreateTable(
                "dbo.MitdkOrganisationEntities",
                c => new
                    {
                        Cvr = c.String(nullable: false, maxLength: 4000),
                        Customer = c.String(nullable: false, maxLength: 4000),
                        OrganizationName = c.String(maxLength: 4000),
                        UnitType = c.String(maxLength: 4000),
                        CommercialName = c.String(maxLength: 4000),
                    })
                .PrimaryKey(t => new { t.Cvr, t.Customer });
            
            // The two MitdkOrganisationEntity_ columns are non-null, so every contact point must
            // belong to an organisation, while the primary key is ContactPointId alone.
            CreateTable(
                "dbo.MitdkContactPointEntities",
                c => new
                    {
                        ContactPointId = c.String(nullable: false, maxLength: 4000),
                        ContactPointType = c.String(nullable: false, maxLength: 4000),
                        Identifier = c.String(maxLength: 4000),
                        IsRoleContactPoint = c.Boolean(nullable: false),
                        IsBusinessContactPoint = c.Boolean(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        ProductionUnitNames = c.String(maxLength: 4000),
                        IdentifierLegalUnit = c.String(maxLength: 4000),
                        MitdkOrganisationEntity_Cvr = c.String(nullable: false, maxLength: 4000),
                        MitdkOrganisationEntity_Customer = c.String(nullable: false, maxLength: 4000),
                    })
                .PrimaryKey(t => t.ContactPointId);
            
            CreateIndex("dbo.MitdkContactPointEntities", new[] { "MitdkOrganisationEntity_Cvr", "MitdkOrganisationEntity_Customer" });
            // With cascadeDelete false, an organisation that still has contact points cannot be
            // deleted until those rows are removed.
            AddForeignKey("dbo.MitdkContactPointEntities", new[] { "MitdkOrganisationEntity_Cvr", "MitdkOrganisationEntity_Customer" }, "dbo.MitdkOrganisationEntities", new[] { "Cvr", "Customer" }, cascadeDelete: false);
        }
        
        public override void Down()
        {
            DropIndex("dbo.MitdkContactPointEntities", new[] { "MitdkOrganisationEntity_Cvr", "MitdkOrganisationEntity_Customer" });
            DropForeignKey("dbo.MitdkContactPointEntities", new[] { "MitdkOrganisationEntity_Cvr", "MitdkOrganisationEntity_Customer" }, "dbo.MitdkOrganisationEntities");
            // The contact point table is dropped first because its foreign key references the
            // organisation table.
            DropTable("dbo.MitdkContactPointEntities");
            DropTable("dbo.MitdkOrganisationEntities");
        }
    }
}
