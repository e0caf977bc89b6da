/*
 * Adds a non-null boolean CheckWhenCertificateExpires column to DiagnosticConfigurations, and Down
 * drops it along with its stored values.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddDiagnosticCertExpires : DbMigration
    {
        public override void Up()
        {
            // Unlike VisibleInAddIn, this column is given no explicit default value.
            AddColumn("dbo.DiagnosticConfigurations", "CheckWhenCertificateExpires", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.DiagnosticConfigurations", "CheckWhenCertificateExpires");
        }
    }
}
