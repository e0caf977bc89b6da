/*
 * Adds a nullable EboksRestSysId text column of up to 4000 characters to the MailBoxes table, and
 * removes it again on rollback. Entity Framework calls Up to apply the step and Down to revert it.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class AddEboksRestSysIdToMailBox : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddEboksRestSysIdToMailBox));

        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "EboksRestSysId", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            // Dropping the column discards its stored values, so reverting and then reapplying
            // leaves every mailbox with a null EboksRestSysId.
            DropColumn("dbo.MailBoxes", "EboksRestSysId");
        }

        string IMigrationMetadata.Id
        {
            get { return "201512011943401_AddEboksRestSysIdToMailBox"; }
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
