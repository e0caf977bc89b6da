/*
 * Adds the optional SubjectTagSendAsNoSmime string column to MailBoxes, capped at 4000 characters,
 * and drops it on rollback. SendAsFeatureUpdated, later in this set, drops the same column again.
 */
namespace LorveTix.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class AddPropertySubjectTagSendAsNoSmimeToMailBox : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Lets Target read the 'Target' resource that belongs to this migration class.
        /// </summary>
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddPropertySubjectTagSendAsNoSmimeToMailBox));
        
        string IMigrationMetadata.Id
        {
            get { return "201909211710572_AddPropertySubjectTagSendAsNoSmimeToMailBox"; }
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
            AddColumn("dbo.MailBoxes", "SubjectTagSendAsNoSmime", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            // Any stored subject tags are lost when this runs.
            DropColumn("dbo.MailBoxes", "SubjectTagSendAsNoSmime");
        }
    }
}
