/*
 * Adds the optional MsipLabel string column to MailBoxes on upgrade and removes it on downgrade.
 * No system parameter row is touched here.
 */
namespace LorveTix.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class AddMsipToMailBoxAndUpdateSystemParameter : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddMsipToMailBoxAndUpdateSystemParameter));
        
        string IMigrationMetadata.Id
        {
            get { return "201912261700114_AddMsipToMailBoxAndUpdateSystemParameter"; }
        }
        
        string IMigrationMetadata.Source
        {
            // Source is null, so no stored source model is supplied for this migration.
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "MsipLabel", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            // Dropping the column discards every stored label, so after rolling back and
            // reapplying, all rows hold NULL.
            DropColumn("dbo.MailBoxes", "MsipLabel");
        }
    }
}
