/*
 * Adds a non-null integer TriggerType column to DiagnosticConfigurations with no explicit default
 * value. Down drops it along with its values.
 */
namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddedTriggerTypeForDiagnostics : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.DiagnosticConfigurations", "TriggerType", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.DiagnosticConfigurations", "TriggerType");
        }
    }
}
