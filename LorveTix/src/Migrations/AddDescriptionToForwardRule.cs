/*
 * Adds a nullable free-text RuleDescription column to ForwardRuleEntities on upgrade and drops it
 * again, with its data, on downgrade.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddDescriptionToForwardRule : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ForwardRuleEntities", "RuleDescription", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ForwardRuleEntities", "RuleDescription");
        }
    }
}
