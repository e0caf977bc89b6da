/*
 * Entity Framework code-first migration that replaces the flat dbo.ForwardRules table with four
 * related tables. A rule table is keyed by rule name plus customer, header and file tables hang
 * off that key, and a body table is referenced from the rule. Up builds the new tables and then
 * drops the old one. Down recreates the flat table and then removes the indexes, foreign keys and
 * tables that Up added.
 */
using System;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace LorveTix.Migrations
{
    public sealed class UpdateForwardRule : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Resources are looked up under this type's name; the "Target" entry is read by the Target
        /// property.
        /// </summary>
        private readonly ResourceManager Resources = new ResourceManager(typeof(UpdateForwardRule));

        /// <summary>
        /// EF records this timestamp-prefixed Id in its migration history and orders migrations by
        /// it.
        /// </summary>
        string IMigrationMetadata.Id
        {
            get { return "202202061332465_UpdateForwardRule"; }
        }

        string IMigrationMetadata.Source
        {
            // Null means no source model snapshot is supplied for this migration.
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            // The target model snapshot comes from the "Target" resource entry, not from code.
            get { return Resources.GetString("Target"); }
        }

        /// <summary>
        /// Up drops dbo.ForwardRules without copying its rows into the new tables, so rules stored
        /// there do not carry over.
        /// </summary>
        public override void Up()
        {
            // Rules keep the old composite key of RuleName plus Customer. Body_Id is nullable, so
            // a rule may have no body. Deleting a body cascades to the rules that point to it.
            CreateTable(
                "dbo.ForwardRuleEntities",
                c => new
                    {
                        RuleName = c.String(nullable: false, maxLength: 4000),
                        Customer = c.String(nullable: false, maxLength: 4000),
                        Concerned = c.Int(nullable: false),
                        Destination = c.String(maxLength: 4000),
                        Body_Id = c.Int(),
                    })
                .PrimaryKey(t => new { t.RuleName, t.Customer })
                .ForeignKey("dbo.ForwardRuleBodyEntities", t => t.Body_Id, cascadeDelete: true)
                .Index(t => t.Body_Id);
            
            // Each header row belongs to a rule through two columns that together match the rule's
            // composite key. With cascadeDelete, deleting a rule removes its headers, and the
            // index supports lookups by rule.
            CreateTable(
                "dbo.ForwardRuleHeaderEntities",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Reference = c.String(maxLength: 4000),
                        Key = c.String(maxLength: 4000),
                        Data = c.String(maxLength: 4000),
                        GlobalMapper = c.Boolean(nullable: false),
                        ForwardRuleEntity_RuleName = c.String(maxLength: 4000),
                        ForwardRuleEntity_Customer = c.String(maxLength: 4000),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ForwardRuleEntities", t => new { t.ForwardRuleEntity_RuleName, t.ForwardRuleEntity_Customer }, cascadeDelete: true)
                .Index(t => new { t.ForwardRuleEntity_RuleName, t.ForwardRuleEntity_Customer });
            
            // File rows take over the CSV and fixed-content settings from the old flat table, plus
            // SpecialFormatList, and link to a rule the same way headers do.
            CreateTable(
                "dbo.ForwardRuleFileEntities",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Reference = c.String(maxLength: 4000),
                        SeparatorCharacter = c.String(maxLength: 4000),
                        IsCsv = c.Boolean(nullable: false),
                        PositionList = c.String(maxLength: 4000),
                        SpecialFormatList = c.String(maxLength: 4000),
                        IsFixedContent = c.Boolean(nullable: false),
                        ForwardRuleEntity_RuleName = c.String(maxLength: 4000),
                        ForwardRuleEntity_Customer = c.String(maxLength: 4000),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ForwardRuleEntities", t => new { t.ForwardRuleEntity_RuleName, t.ForwardRuleEntity_Customer }, cascadeDelete: true)
                .Index(t => new { t.ForwardRuleEntity_RuleName, t.ForwardRuleEntity_Customer });
            
            // The body table has no foreign key of its own; it is only the target of
            // ForwardRuleEntities.Body_Id.
            CreateTable(
                "dbo.ForwardRuleBodyEntities",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Reference = c.String(maxLength: 4000),
                        Constant = c.String(maxLength: 4000),
                        Csv = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            DropTable("dbo.ForwardRules");
        }
        
        public override void Down()
        {
            // The recreated flat table comes back empty, since nothing copies rows back from the
            // new tables.
            CreateTable(
                "dbo.ForwardRules",
                c => new
                    {
                        RuleName = c.String(nullable: false, maxLength: 4000),
                        Customer = c.String(nullable: false, maxLength: 4000),
                        Concerned = c.Int(nullable: false),
                        Type = c.Int(nullable: false),
                        Destination = c.String(maxLength: 4000),
                        IsCsv = c.Boolean(nullable: false),
                        SeparatorCharacter = c.String(maxLength: 4000),
                        IsFixedContent = c.Boolean(nullable: false),
                        PositionList = c.String(maxLength: 4000),
                    })
                .PrimaryKey(t => new { t.RuleName, t.Customer });
            
            // Indexes and foreign keys are removed before any table, because a referenced table
            // cannot be dropped while a key still points at it.
            DropIndex("dbo.ForwardRuleFileEntities", new[] { "ForwardRuleEntity_RuleName", "ForwardRuleEntity_Customer" });
            DropIndex("dbo.ForwardRuleHeaderEntities", new[] { "ForwardRuleEntity_RuleName", "ForwardRuleEntity_Customer" });
            DropIndex("dbo.ForwardRuleEntities", new[] { "Body_Id" });
            DropForeignKey("dbo.ForwardRuleFileEntities", new[] { "ForwardRuleEntity_RuleName", "ForwardRuleEntity_Customer" }, "dbo.ForwardRuleEntities");
            DropForeignKey("dbo.ForwardRuleHeaderEntities", new[] { "ForwardRuleEntity_RuleName", "ForwardRuleEntity_Customer" }, "dbo.ForwardRuleEntities");
            DropForeignKey("dbo.ForwardRuleEntities", "Body_Id", "dbo.ForwardRuleBodyEntities");
            DropTable("dbo.ForwardRuleBodyEntities");
            DropTable("dbo.ForwardRuleFileEntities");
            DropTable("dbo.ForwardRuleHeaderEntities");
            // ForwardRuleEntities is dropped last because the header and file tables referenced
            // it.
            DropTable("dbo.ForwardRuleEntities");
        }
    }
}
