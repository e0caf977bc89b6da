/*
 * Adds a non-null boolean column to DiagnosticConfigurations when upgrading, and drops it when
 * downgrading.
 */
namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddDiagnosticLookup : DbMigration
    {
        public override void Up()
        {
            // The false default fills in existing rows, which a non-null column needs.
            AddColumn("dbo.DiagnosticConfigurations", "IncludeCvrCprLookupInfo", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.DiagnosticConfigurations", "IncludeCvrCprLookupInfo");
        }
    }
}
