/*
 * Adds two optional string columns of up to 4000 characters to MailBoxes, one for the Cpr and one
 * for the Cvr reply material type. Rollback removes both.
 */
namespace LorveTix.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class AddEboksReplyMaterialTypes : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddEboksReplyMaterialTypes));
        
        string IMigrationMetadata.Id
        {
            // Entity Framework sorts migrations by this Id, so its numeric prefix decides when
            // this migration runs relative to the others.
            get { return "201906012024164_AddEboksReplyMaterialTypes"; }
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
            AddColumn("dbo.MailBoxes", "EboksCprReplyMaterialType", c => c.String(maxLength: 4000));
            AddColumn("dbo.MailBoxes", "EboksCvrReplyMaterialType", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            // Down drops the columns in the reverse order of Up, and any values stored in them are
            // lost.
            DropColumn("dbo.MailBoxes", "EboksCvrReplyMaterialType");
            DropColumn("dbo.MailBoxes", "EboksCprReplyMaterialType");
        }
    }
}
