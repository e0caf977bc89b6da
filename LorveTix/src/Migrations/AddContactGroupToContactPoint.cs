/*
 * Adds a nullable ContactGroups string column of at most 4000 characters to two contact point
 * tables, and Down removes both again.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddContactGroupToContactPoint : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.NgDpContactPoints", "ContactGroups", c => c.String(maxLength: 4000));
            AddColumn("dbo.MitdkContactPointEntities", "ContactGroups", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            // Down drops the columns in the reverse order that Up added them.
            DropColumn("dbo.MitdkContactPointEntities", "ContactGroups");
            DropColumn("dbo.NgDpContactPoints", "ContactGroups");
        }
    }
}
