/*
 * Adds a CheckReadMails boolean column to dbo.DiagnosticConfigurations, and drops it when the
 * migration is rolled back.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedCheckReadMailsForDiagnostics : DbMigration
    {
        public override void Up()
        {
            // The column is non-nullable, so each row holds true or false and never NULL.
            AddColumn("dbo.DiagnosticConfigurations", "CheckReadMails", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.DiagnosticConfigurations", "CheckReadMails");
        }
    }
}
