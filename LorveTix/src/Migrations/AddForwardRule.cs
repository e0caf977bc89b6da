/*
 * Entity Framework migration that creates the dbo.ForwardRules table on upgrade and drops it on
 * downgrade.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class AddForwardRule : DbMigration
    {
        public override void Up()
        {
            // All columns but HostList are required; the composite key of RuleName and Customer
            // lets one rule name repeat across customers but not within one.
            CreateTable(
                "dbo.ForwardRules",
                c => new
                    {
                        RuleName = c.String(nullable: false, maxLength: 4000),
                        Customer = c.String(nullable: false, maxLength: 4000),
                        OnlyFromStr = c.String(nullable: false, maxLength: 4000),
                        OnlyToStr = c.String(nullable: false, maxLength: 4000),
                        OnlyCcStr = c.String(nullable: false, maxLength: 4000),
                        Enabled = c.Boolean(nullable: false),
                        OnlyAuthUsersStr = c.String(nullable: false, maxLength: 4000),
                        Delete = c.Boolean(nullable: false),
                        HostList = c.String(maxLength: 4000),
                    })
                .PrimaryKey(t => new { t.RuleName, t.Customer });

        }
        
        public override void Down()
        {
            // Dropping the table also discards every stored rule, so a later Up starts empty.
            DropTable("dbo.ForwardRules");
        }
    }
}
