/*
 * Adds the non-nullable SupportTunnelmail flag to MailBoxes and removes it again on rollback, with
 * the usual Entity Framework migration metadata.
 */
namespace LorveTix.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class AddSupportTunnelmail : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddSupportTunnelmail));

        string IMigrationMetadata.Id
        {
            get { return "202105300741310_AddSupportTunnelmail"; }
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
            // The column is non-nullable and no default is given, so Entity Framework adds it with
            // the type default and existing mailboxes get false.
            AddColumn("dbo.MailBoxes", "SupportTunnelmail", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "SupportTunnelmail");
        }
    }
}
