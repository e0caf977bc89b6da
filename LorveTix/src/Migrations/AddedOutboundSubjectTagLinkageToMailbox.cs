/*
 * Adds an optional SubjectTagLinkage text column, capped at 4000 characters, to MailBoxes;
 * downgrading drops the column and any values it holds.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedOutboundSubjectTagLinkageToMailbox : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "SubjectTagLinkage", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MailBoxes", "SubjectTagLinkage");
        }
    }
}
