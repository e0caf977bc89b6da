/*
 * Adds the required Boolean column UseEwsImpersonationOnMailBox to MailBoxes and removes it on
 * rollback.
 */
namespace LorveTix.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class AddUseEwsImpersonationOnMailBoxPropertyOnMailBox : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddUseEwsImpersonationOnMailBoxPropertyOnMailBox));
        
        string IMigrationMetadata.Id {
            // Fixes this migration's position in the ordered migration history.
            get { return "201909182003381_AddUseEwsImpersonationOnMailBoxPropertyOnMailBox"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up() {
            // The column is non-nullable, so the false default is what lets the database fill it
            // in for rows that already exist. Without a default, adding it to a populated table
            // would fail.
            AddColumn("dbo.MailBoxes", "UseEwsImpersonationOnMailBox", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down() {
            DropColumn("dbo.MailBoxes", "UseEwsImpersonationOnMailBox");
        }
    }
}
