/*
 * Adds three boolean flags to the contact-point table, and Down drops them in reverse order.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UpdateContactPoint : DbMigration
    {
        public override void Up()
        {
            // These columns are declared non-nullable, so every row, existing or new, must hold a
            // value for each.
            AddColumn("dbo.NgDpContactPoints", "IsVisible", c => c.Boolean(nullable: false));
            AddColumn("dbo.NgDpContactPoints", "Active", c => c.Boolean(nullable: false));
            AddColumn("dbo.NgDpContactPoints", "ActiveInIxnebex", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.NgDpContactPoints", "ActiveInIxnebex");
            DropColumn("dbo.NgDpContactPoints", "Active");
            DropColumn("dbo.NgDpContactPoints", "IsVisible");
        }
    }
}
