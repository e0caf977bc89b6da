/*
 * Creates the DatabaseUpdates table when applied and drops it on rollback. The table has an
 * identity integer key and a required DateTime column. Entity Framework reads Id, Source and
 * Target through IMigrationMetadata to place this migration in order and to record its model
 * snapshot.
 */
namespace LorveTix.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class AddDatabaseUpdateTable : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Resources are looked up by this type, so Target reads the 'Target' entry from the
        /// resource set tied to this class.
        /// </summary>
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddDatabaseUpdateTable));
        
        string IMigrationMetadata.Id
        {
            get { return "202001191048206_AddDatabaseUpdateTable"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            CreateTable(
                "dbo.DatabaseUpdates",
                c => new
                    {
                        DbId = c.Int(nullable: false, identity: true),
                        Timestamp = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.DbId);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.DatabaseUpdates");
        }
    }
}
