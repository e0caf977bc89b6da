/*
 * Adds the optional InboundMailAliases string column, at most 4000 characters, to MailBoxes and
 * drops it again on rollback.
 */
namespace LorveTix.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class AddInboundMailAddressesToMailbox : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddInboundMailAddressesToMailbox));
        
        string IMigrationMetadata.Id
        {
            get { return "202005121942152_AddInboundMailAddressesToMailbox"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            // Returns the model snapshot stored in this class's resources, which Entity Framework
            // compares with the current model to detect pending changes.
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            // No nullable flag is given, so the column is nullable and existing rows get NULL.
            AddColumn("dbo.MailBoxes", "InboundMailAliases", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "InboundMailAliases");
        }
    }
}
