/*
 * Scopes five configuration tables by customer. Up adds a non-null Customer column to each table,
 * then replaces each table's single-column primary key with that column plus Customer, so one key
 * value can exist once per customer. Down undoes these steps in the opposite order. A column has
 * to exist before it can be part of a key, and the composite key has to be gone before its
 * Customer column can be dropped.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddCustomer : DbMigration
    {
        public override void Up()
        {
            // Existing rows receive "default" as their Customer value, and this default is what
            // lets a non-null column be added to a table that already holds rows.
            AddColumn("dbo.MessageTypeDescriptions", "Customer", c => c.String(nullable: false, maxLength: 4000, defaultValue: "default"));
            AddColumn("dbo.SystemParameters", "Customer", c => c.String(nullable: false, maxLength: 4000, defaultValue: "default"));
            AddColumn("dbo.MailBoxes", "Customer", c => c.String(nullable: false, maxLength: 4000, defaultValue: "default"));
            AddColumn("dbo.DiagnosticConfigurations", "Customer", c => c.String(nullable: false, maxLength: 4000, defaultValue: "default"));
            AddColumn("dbo.RedistributionActions", "Customer", c => c.String(nullable: false, maxLength: 4000, defaultValue: "default"));
            
            // The old key is dropped before the new one is added, because a table holds only one
            // primary key. Example: MessageType 'X' may then appear once for 'default' and once
            // for another customer.
            DropPrimaryKey("dbo.MessageTypeDescriptions", new[] { "MessageType" });
            AddPrimaryKey("dbo.MessageTypeDescriptions", new[] { "MessageType", "Customer" });

            DropPrimaryKey("dbo.SystemParameters", new[] { "ParameterType" });
            AddPrimaryKey("dbo.SystemParameters", new[] { "ParameterType", "Customer" });

            DropPrimaryKey("dbo.MailBoxes", new[] { "DisplaySenderName" });
            AddPrimaryKey("dbo.MailBoxes", new[] { "DisplaySenderName", "Customer" });

            DropPrimaryKey("dbo.DiagnosticConfigurations", new[] { "MailAddress" });
            AddPrimaryKey("dbo.DiagnosticConfigurations", new[] { "MailAddress", "Customer" });

            DropPrimaryKey("dbo.RedistributionActions", new[] { "Name" });
            AddPrimaryKey("dbo.RedistributionActions", new[] { "Name", "Customer" });
        }
        
        public override void Down()
        {
            // Restoring a single-column key succeeds only if no key value appears under more than
            // one customer by this point.
            DropPrimaryKey("dbo.RedistributionActions", new[] { "Name", "Customer" });
            AddPrimaryKey("dbo.RedistributionActions", "Name");

            DropPrimaryKey("dbo.DiagnosticConfigurations", new[] { "MailAddress", "Customer" });
            AddPrimaryKey("dbo.DiagnosticConfigurations", "MailAddress");

            DropPrimaryKey("dbo.MailBoxes", new[] { "DisplaySenderName", "Customer" });
            AddPrimaryKey("dbo.MailBoxes", "DisplaySenderName");

            DropPrimaryKey("dbo.SystemParameters", new[] { "ParameterType", "Customer" });
            AddPrimaryKey("dbo.SystemParameters", "ParameterType");

            DropPrimaryKey("dbo.MessageTypeDescriptions", new[] { "MessageType", "Customer" });
            AddPrimaryKey("dbo.MessageTypeDescriptions", "MessageType");

            // The columns are dropped last, once no primary key refers to them.
            DropColumn("dbo.RedistributionActions", "Customer");
            DropColumn("dbo.DiagnosticConfigurations", "Customer");
            DropColumn("dbo.MailBoxes", "Customer");
            DropColumn("dbo.SystemParameters", "Customer");
            DropColumn("dbo.MessageTypeDescriptions", "Customer");
        }
    }
}
