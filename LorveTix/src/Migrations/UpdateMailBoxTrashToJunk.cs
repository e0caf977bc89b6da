/*
 * Replaces the IncludedTrashFolderName column on MailBoxes with JunkEmailFolderNames, and Down
 * restores the old column in place of the new one.
 */
namespace LorveTix.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class UpdateMailBoxTrashToJunk : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(UpdateMailBoxTrashToJunk));

        string IMigrationMetadata.Id
        {
            get { return "202107280942144_UpdateMailBoxTrashToJunk"; }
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
            AddColumn("dbo.MailBoxes", "JunkEmailFolderNames", c => c.String(maxLength: 4000));
            // Values in the old column are not copied into JunkEmailFolderNames, so they are
            // discarded here.
            DropColumn("dbo.MailBoxes", "IncludedTrashFolderName");
        }
        
        public override void Down()
        {
            // The restored column comes back null for every row, and the data it held before Up is
            // not recovered.
            AddColumn("dbo.MailBoxes", "IncludedTrashFolderName", c => c.String(maxLength: 4000));
            DropColumn("dbo.MailBoxes", "JunkEmailFolderNames");
        }
    }
}
