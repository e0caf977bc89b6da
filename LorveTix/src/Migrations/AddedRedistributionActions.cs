/*
 * Creates the RedistributionActions table for applying the step and drops the whole table when
 * reverting. Each row is keyed by its Name and holds the action's type, the source and target
 * categories, two run flags, and several pairs of from/to folder names.
 */
namespace LorveTix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class AddedRedistributionActions : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddedRedistributionActions));

        public override void Up()
        {
            // Name is the primary key, so it is non-nullable and must be unique across actions.
            // ActionType, RunIndividually and OneTime are also non-nullable, so each insert must
            // supply them. Every other string column is nullable with a 4000-character limit, so a
            // row that leaves out any folder or category still inserts.
            CreateTable(
                "dbo.RedistributionActions",
                c => new
                    {
                        Name = c.String(nullable: false, maxLength: 4000),
                        Description = c.String(maxLength: 4000),
                        DisplayText = c.String(maxLength: 4000),
                        ActionType = c.Int(nullable: false),
                        SourceCategory = c.String(maxLength: 4000),
                        TargetCategory = c.String(maxLength: 4000),
                        RunIndividually = c.Boolean(nullable: false),
                        OneTime = c.Boolean(nullable: false),
                        SourceFolderFrom = c.String(maxLength: 4000),
                        SourceFolderTo = c.String(maxLength: 4000),
                        TargetFolderFrom = c.String(maxLength: 4000),
                        TargetFolderFromCommunalDigitalPost = c.String(maxLength: 4000),
                        TargetFolderFromEboks = c.String(maxLength: 4000),
                        TargetFolderTo = c.String(maxLength: 4000),
                        ExtraFolderTo = c.String(maxLength: 4000),
                    })
                .PrimaryKey(t => t.Name);
        }
        
        public override void Down()
        {
            // Dropping the table deletes every stored action along with it, and reapplying Up
            // recreates the table empty.
            DropTable("dbo.RedistributionActions");
        }

        string IMigrationMetadata.Id
        {
            get { return "201408311557320_AddedRedistributionActions"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
