/*
 * Adds an EboksSignatureSysId string column of at most 4000 characters to the MailBoxes table, and
 * removes it on rollback.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddEboksSignatreSysIdToMailBox : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "EboksSignatureSysId", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            // Rolling back discards every stored value.
            DropColumn("dbo.MailBoxes", "EboksSignatureSysId");
        }
    }
}
