/*
 * Adds two required boolean columns, SendUnsecure and ImmediateMailOnError, to the
 * DiagnosticConfigurations table; downgrade drops them.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class NewDiagnosticParameters : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.DiagnosticConfigurations", "SendUnsecure", c => c.Boolean(nullable: false));
            AddColumn("dbo.DiagnosticConfigurations", "ImmediateMailOnError", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            // Drops run in the reverse order of the adds in Up, so Down mirrors Up step for step.
            DropColumn("dbo.DiagnosticConfigurations", "ImmediateMailOnError");
            DropColumn("dbo.DiagnosticConfigurations", "SendUnsecure");
        }
    }
}
