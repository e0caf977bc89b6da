/*
 * Adds seven nullable text columns to MailBoxes, all prefixed Alternative, holding Exchange REST
 * and EWS settings such as version, application and tenant ids, a per-cycle mail limit, a
 * certificate, a service URL and a group, and Down removes them. Up and Down touch the same seven
 * columns, so rolling back leaves MailBoxes as it was apart from the lost values.
 */
namespace LorveTix.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class AlternativeSystemMailbox : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AlternativeSystemMailbox));

        string IMigrationMetadata.Id
        {
            get { return "202106270853246_AlternativeSystemMailbox"; }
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
            // Each column allows null, so after Up all seven fields are null for existing
            // mailboxes.
            AddColumn("dbo.MailBoxes", "AlternativeExchangeRestVersion", c => c.String(maxLength: 4000));
            AddColumn("dbo.MailBoxes", "AlternativeExchangeRestApplicationId", c => c.String(maxLength: 4000));
            AddColumn("dbo.MailBoxes", "AlternativeExchangeRestTenantId", c => c.String(maxLength: 4000));
            // The per-cycle mail limit is stored as text like the other columns, so the database
            // does not check that it is a number.
            AddColumn("dbo.MailBoxes", "AlternativeExchangeRestMaxNumberOfMailsPerCycle", c => c.String(maxLength: 4000));
            AddColumn("dbo.MailBoxes", "AlternativeExchangeRestCertificateRfc822NameOrThumbprint", c => c.String(maxLength: 4000));
            AddColumn("dbo.MailBoxes", "AlternativeEwsExchangeServiceUrlInsteadOfAutodiscover", c => c.String(maxLength: 4000));
            AddColumn("dbo.MailBoxes", "AlternativeUnconfiguredMailboxExchangeGroup", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            // Columns are dropped in the reverse order of their creation, and every value written
            // to them is lost on rollback.
            DropColumn("dbo.MailBoxes", "AlternativeUnconfiguredMailboxExchangeGroup");
            DropColumn("dbo.MailBoxes", "AlternativeEwsExchangeServiceUrlInsteadOfAutodiscover");
            DropColumn("dbo.MailBoxes", "AlternativeExchangeRestCertificateRfc822NameOrThumbprint");
            DropColumn("dbo.MailBoxes", "AlternativeExchangeRestMaxNumberOfMailsPerCycle");
            DropColumn("dbo.MailBoxes", "AlternativeExchangeRestTenantId");
            DropColumn("dbo.MailBoxes", "AlternativeExchangeRestApplicationId");
            DropColumn("dbo.MailBoxes", "AlternativeExchangeRestVersion");
        }
    }
}
