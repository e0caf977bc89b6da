/*
 * Turns the Id column of NgDpDomainReplacements into an identity column on upgrade and back into a
 * plain required integer on downgrade.
 */
namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class UpdateNgDpDomainReplacement : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.NgDpDomainReplacements", "Id", c => c.Int(nullable: false, identity: true));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.NgDpDomainReplacements", "Id", c => c.Int(nullable: false));
        }
    }
}
