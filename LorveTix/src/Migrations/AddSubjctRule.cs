/*
 * Creates a ForwardRuleSubjectEntities table, adds three text columns to ForwardRuleEntities and
 * links each rule to an optional subject by a cascading foreign key; Down undoes these steps in
 * reverse order.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddSubjctRule : DbMigration
    {
        public override void Up()
        {
            // The table comes first because the foreign key added below points at its Id.
            CreateTable(
                "dbo.ForwardRuleSubjectEntities",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        FromRegex = c.String(maxLength: 4000),
                        ActionType = c.String(maxLength: 4000),
                        RecordCreatorInfoAsHtml = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            AddColumn("dbo.ForwardRuleEntities", "From", c => c.String(maxLength: 4000));
            AddColumn("dbo.ForwardRuleEntities", "OriginalFrom", c => c.String(maxLength: 4000));
            AddColumn("dbo.ForwardRuleEntities", "Recipients", c => c.String(maxLength: 4000));
            // c.Int() with no arguments leaves Subject_Id nullable, so existing rules start
            // without a subject.
            AddColumn("dbo.ForwardRuleEntities", "Subject_Id", c => c.Int());
            // With cascadeDelete, deleting a subject row also deletes every forward rule pointing
            // at it.
            AddForeignKey("dbo.ForwardRuleEntities", "Subject_Id", "dbo.ForwardRuleSubjectEntities", "Id", cascadeDelete: true);
            CreateIndex("dbo.ForwardRuleEntities", "Subject_Id");
        }
        
        public override void Down()
        {
            // The index and foreign key go before the column they cover, and the referenced table
            // goes last.
            DropIndex("dbo.ForwardRuleEntities", new[] { "Subject_Id" });
            DropForeignKey("dbo.ForwardRuleEntities", "Subject_Id", "dbo.ForwardRuleSubjectEntities");
            DropColumn("dbo.ForwardRuleEntities", "Subject_Id");
            DropColumn("dbo.ForwardRuleEntities", "Recipients");
            DropColumn("dbo.ForwardRuleEntities", "OriginalFrom");
            DropColumn("dbo.ForwardRuleEntities", "From");
            DropTable("dbo.ForwardRuleSubjectEntities");
        }
    }
}
