/*
 * Adds three required boolean flags to ForwardRuleEntities, one each for the From, OriginalFrom
 * and recipient columns, and drops them in reverse order on downgrade.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RegExAddedToForwardRules : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ForwardRuleEntities", "FromIsRegEx", c => c.Boolean(nullable: false));
            AddColumn("dbo.ForwardRuleEntities", "OriginalFromIsRegEx", c => c.Boolean(nullable: false));
            AddColumn("dbo.ForwardRuleEntities", "RecipientIsRegEx", c => c.Boolean(nullable: false));
        }
        
        /// <summary>
        /// Dropping a column removes its stored flag values, so a later Up starts them afresh.
        /// </summary>
        public override void Down()
        {
            DropColumn("dbo.ForwardRuleEntities", "RecipientIsRegEx");
            DropColumn("dbo.ForwardRuleEntities", "OriginalFromIsRegEx");
            DropColumn("dbo.ForwardRuleEntities", "FromIsRegEx");
        }
    }
}
