/*
 * Adds a non-nullable boolean IncludeAttachmentDetails column to DiagnosticConfigurations, and
 * drops it on rollback.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UpdatedDignostic : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.DiagnosticConfigurations", "IncludeAttachmentDetails", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            // Rolling back discards this setting for every row.
            DropColumn("dbo.DiagnosticConfigurations", "IncludeAttachmentDetails");
        }
    }
}
