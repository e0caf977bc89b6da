/*
 * Adds a required Disabled flag and an optional Comment string to forward rules; Down drops them
 * in reverse order.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UpdateForwardRuleEntity : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ForwardRuleEntities", "Disabled", c => c.Boolean(nullable: false));
            AddColumn("dbo.ForwardRuleEntities", "Comment", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            // Comment goes first, mirroring Up in reverse.
            DropColumn("dbo.ForwardRuleEntities", "Comment");
            DropColumn("dbo.ForwardRuleEntities", "Disabled");
        }
    }
}
