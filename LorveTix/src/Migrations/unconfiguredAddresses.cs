/*
 * Creates the MailAddressAndInboundAliases table, which pairs a mail address and a customer with
 * an optional inbound alias, and Down drops the whole table with its rows.
 */
namespace LorveTix.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class unconfiguredAddresses : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(unconfiguredAddresses));

        string IMigrationMetadata.Id
        {
            get { return "202103061554094_unconfiguredAddresses"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            // MailAddress and Customer are required and together form the primary key, so an
            // address may appear once per customer but a repeated address-customer pair is
            // rejected; InboundAlias may be null.
            CreateTable(
                "dbo.MailAddressAndInboundAliases",
                c => new
                    {
                        MailAddress = c.String(nullable: false, maxLength: 4000),
                        Customer = c.String(nullable: false, maxLength: 4000),
                        InboundAlias = c.String(maxLength: 4000),
                    })
                .PrimaryKey(t => new { t.MailAddress, t.Customer });
            
        }
        
        public override void Down()
        {
            DropTable("dbo.MailAddressAndInboundAliases");
        }
    }
}
