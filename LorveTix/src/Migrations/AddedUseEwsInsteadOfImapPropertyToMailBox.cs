/*
 * Adds the required Boolean UseEwsInsteadOfImap to MailBoxes, sets existing rows to false, and
 * drops the column on rollback. RenamedEwsPropertyOnMailBoxToExchangeRest later copies this
 * column's values into a new column and then drops it.
 */
namespace LorveTix.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class AddedUseEwsInsteadOfImapPropertyToMailBox : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddedUseEwsInsteadOfImapPropertyToMailBox));
        
        string IMigrationMetadata.Id
        {
            get { return "201909151328299_AddedUseEwsInsteadOfImapPropertyToMailBox"; }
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
            // The false default fills rows that already exist, which a non-nullable column added
            // to a populated table requires.
            AddColumn("dbo.MailBoxes", "UseEwsInsteadOfImap", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "UseEwsInsteadOfImap");
        }
    }
}
