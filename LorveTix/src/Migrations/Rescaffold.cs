/*
 * Makes no schema or data change. Applying it only records its Id and Target model snapshot in the
 * migration history, and later migrations compare against that snapshot.
 */
namespace LorveTix.Migrations {
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class Rescaffold : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Rescaffold));
        
        string IMigrationMetadata.Id
        {
            get { return "201909290933353_Rescaffold"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        /// <summary>
        /// Up is empty, as is Down, so applying or reverting this migration leaves the tables
        /// unchanged.
        /// </summary>
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
