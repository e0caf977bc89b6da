/*
 * Migration dropping SenderClientCertThumbprint from dbo.NgDpOrganisations, restoring it on
 * downgrade.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class RemovePropFromContactPoint : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.NgDpOrganisations", "SenderClientCertThumbprint");
        }
        
        public override void Down()
        {
            // Comes back nullable with null in every row; data dropped by Up is lost.
            AddColumn("dbo.NgDpOrganisations", "SenderClientCertThumbprint", c => c.String(maxLength: 4000));
        }
    }
}
