/*
 * Adds a nullable AlternativeInboxNames text column of up to 4000 characters to the MailBoxes
 * table, and Down drops it again; Entity Framework reads the Id and Target metadata to place and
 * record this step among the other migrations.
 */
namespace LorveTix.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class AddAlternativeInboxNamesForMailbox : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddAlternativeInboxNamesForMailbox));

        string IMigrationMetadata.Id
        {
            // The leading digits set the order in which migrations run, and the whole string is
            // the key recorded in the migration history table.
            get { return "202107171346198_AddAlternativeInboxNamesForMailbox"; }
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
            AddColumn("dbo.MailBoxes", "AlternativeInboxNames", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "AlternativeInboxNames");
        }
    }
}
