/*
 * Adds an ExchangePickupFolder text column of up to 4000 characters to the MailBoxes table, and
 * drops it on rollback. Existing rows receive null because the column is nullable.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class AddedExchangePickupFolderToMailbox : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddedExchangePickupFolderToMailbox));

        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "ExchangePickupFolder", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "ExchangePickupFolder");
        }

        string IMigrationMetadata.Id
        {
            // Entity Framework records applied migrations by this Id and orders them by it, so it
            // must stay unchanged once the step has run against a database.
            get { return "201409191901443_AddedExchangePickupFolderToMailbox"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
