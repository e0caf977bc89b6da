/*
 * Creates the DiagnosticConfigurations table, one row per mail address, holding monitoring,
 * notification and check-timing settings; downgrade drops the table with all its rows.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class DiagnosticConfigurationAdded : DbMigration
    {
        public override void Up()
        {
            // MailAddress is the primary key and is declared non-null, so each address can hold
            // only one configuration row; every other column is also required.
            CreateTable(
                "dbo.DiagnosticConfigurations",
                c => new
                    {
                        MailAddress = c.String(nullable: false, maxLength: 4000),
                        Monitored = c.Boolean(nullable: false),
                        SendMail = c.Boolean(nullable: false),
                        SendSms = c.Boolean(nullable: false),
                        Speak = c.Boolean(nullable: false),
                        TimeOfDay = c.DateTime(nullable: false),
                        MinutesBetweenChecks = c.Int(nullable: false),
                        LastCheck = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.MailAddress);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.DiagnosticConfigurations");
        }
    }
}
