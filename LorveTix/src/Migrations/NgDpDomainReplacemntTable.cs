/*
 * Creates the NgDpDomainReplacements table keyed on Id and Customer together, and drops it on
 * downgrade.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class NgDpDomainReplacemntTable : DbMigration
    {
        public override void Up()
        {
            // Customer is non-nullable because it is part of the primary key; NgDpOrganisation_Cvr
            // is a plain column with no foreign key declared.
            CreateTable(
                "dbo.NgDpDomainReplacements",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Customer = c.String(nullable: false, maxLength: 4000),
                        Domain = c.String(maxLength: 4000),
                        NgDpOrganisation_Cvr = c.String(maxLength: 4000),
                    })
                .PrimaryKey(t => new { t.Id, t.Customer });
        }
        
        public override void Down()
        {
            DropTable("dbo.NgDpDomainReplacements");
        }
    }
}
