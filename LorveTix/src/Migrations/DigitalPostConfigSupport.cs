/*
 * Entity Framework migration that adds a DigitalPostConfig string column of up to 4000 characters
 * to MailBoxes and drops it when rolled back.
 */
namespace LorveTix.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class DigitalPostConfigSupport : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MailBoxes", "DigitalPostConfig", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            // Dropping the column discards any values stored in it.
            DropColumn("dbo.MailBoxes", "DigitalPostConfig");
        }
    }
}
