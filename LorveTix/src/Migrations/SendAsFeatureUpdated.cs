/*
 * Adds the required Boolean SendAsMailBox column to MailBoxes and drops the
 * SubjectTagSendAsNoSmime string column. Rollback recreates the string column and drops the
 * Boolean.
 */
namespace LorveTix.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class SendAsFeatureUpdated : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(SendAsFeatureUpdated));
        
        string IMigrationMetadata.Id
        {
            get { return "201909281128135_SendAsFeatureUpdated"; }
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
            // The false default fills existing rows, which the non-nullable column requires.
            AddColumn("dbo.MailBoxes", "SendAsMailBox", c => c.Boolean(nullable: false, defaultValue: false));
            // Dropping the column discards all stored subject tags. Down recreates it empty, so
            // after a rollback every row holds NULL.
            DropColumn("dbo.MailBoxes", "SubjectTagSendAsNoSmime");
        }
        
        public override void Down()
        {
            AddColumn("dbo.MailBoxes", "SubjectTagSendAsNoSmime", c => c.String(maxLength: 4000));
            DropColumn("dbo.MailBoxes", "SendAsMailBox");
        }
    }
}
