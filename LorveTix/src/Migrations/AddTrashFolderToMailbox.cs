/*
 * Adds the nullable IncludedTrashFolderName text column to MailBoxes, and Down removes it;
 * UpdateMailBoxTrashToJunk later drops this column and adds JunkEmailFolderNames in its place.
 */
namespace LorveTix.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class AddTrashFolderToMailbox : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddTrashFolderToMailbox));

        string IMigrationMetadata.Id
        {
            get { return "202107271539078_AddTrashFolderToMailbox"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            // Target is the serialized model snapshot stored in this class's resource file under
            // the key Target, while Source returns null so no earlier snapshot is kept.
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "IncludedTrashFolderName", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "IncludedTrashFolderName");
        }
    }
}
