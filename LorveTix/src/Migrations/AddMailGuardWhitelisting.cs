/*
 * Creates a whitelist table of address-or-domain entries per customer; Down drops it together with
 * all its rows.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddMailGuardWhitelisting : DbMigration
    {
        public override void Up()
        {
            // Both required columns form a composite primary key, so one address or domain may be
            // listed once per customer, for any number of customers.
            CreateTable(
                "dbo.MailGuardWhitelistItemEntities",
                c => new
                    {
                        MailAddressOrDomain = c.String(nullable: false, maxLength: 4000),
                        Customer = c.String(nullable: false, maxLength: 4000),
                    })
                .PrimaryKey(t => new { t.MailAddressOrDomain, t.Customer });
        }
        
        public override void Down()
        {
            DropTable("dbo.MailGuardWhitelistItemEntities");
        }
    }
}
