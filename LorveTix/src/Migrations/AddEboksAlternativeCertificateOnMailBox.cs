/*
 * Adds the EboksRestAlternativeCetrificateRfc822Name string column to dbo.MailBoxes, and drops it
 * again on rollback.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddEboksAlternativeCertificateOnMailBox : DbMigration
    {
        public override void Up()
        {
            // The column holds strings of up to 4000 characters.
            AddColumn("dbo.MailBoxes", "EboksRestAlternativeCetrificateRfc822Name", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            // Down reverses Up and discards any stored values.
            DropColumn("dbo.MailBoxes", "EboksRestAlternativeCetrificateRfc822Name");
        }
    }
}
