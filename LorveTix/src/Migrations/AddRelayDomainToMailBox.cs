/*
 * Adds the RelayDomain string column to dbo.MailBoxes, and rollback drops it.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddRelayDomainToMailBox : DbMigration
    {
        public override void Up()
        {
            // The column is a string of up to 4000 characters.
            AddColumn("dbo.MailBoxes", "RelayDomain", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            // Dropping the column discards its data.
            DropColumn("dbo.MailBoxes", "RelayDomain");
        }
    }
}
