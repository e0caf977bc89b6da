/*
 * Adds a nullable SubjectTagForceSignOnly text column of up to 4000 characters to the MailBoxes
 * table, and drops it on rollback. The explicit IMigrationMetadata members give Entity Framework
 * this step's Id and its stored model snapshot.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class AddForceSignOnlySubjectTag : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddForceSignOnlySubjectTag));

        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "SubjectTagForceSignOnly", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "SubjectTagForceSignOnly");
        }

        string IMigrationMetadata.Id
        {
            get { return "201508311828302_AddForceSignOnlySubjectTag"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            // The snapshot comes from the resource set whose base name is this type's full name,
            // so renaming or moving the class without its resource file breaks the lookup.
            get { return Resources.GetString("Target"); }
        }
    }
}
