/*
 * Adds a non-nullable boolean CertificateMayNotBeUsed column to MailBoxes, and drops it on
 * rollback.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedCertificteMayNotBeUsedParameterToMailbox : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "CertificateMayNotBeUsed", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            // Any flag values set since the upgrade are lost here.
            DropColumn("dbo.MailBoxes", "CertificateMayNotBeUsed");
        }
    }
}
