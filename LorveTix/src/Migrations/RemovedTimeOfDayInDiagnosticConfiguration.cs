/*
 * Removes the TimeOfDay column from DiagnosticConfigurations on upgrade; downgrade restores it as
 * a required date-time column but cannot bring back the dropped values.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemovedTimeOfDayInDiagnosticConfiguration : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.DiagnosticConfigurations", "TimeOfDay");
        }
        
        public override void Down()
        {
            AddColumn("dbo.DiagnosticConfigurations", "TimeOfDay", c => c.DateTime(nullable: false));
        }
    }
}
