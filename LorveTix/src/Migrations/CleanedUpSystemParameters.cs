/*
 * Deletes every SystemParameters row whose ParameterType is 119, using raw SQL instead of a schema
 * operation.
 */
namespace LorveTix.Migrations {
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class CleanedUpSystemParameters : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(CleanedUpSystemParameters));
        
        string IMigrationMetadata.Id
        {
            get { return "201909220703343_CleanedUpSystemParameters"; }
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
            // If no rows match, this is not an error; the statement simply deletes nothing.
            Sql("DELETE FROM SystemParameters WHERE ParameterType=119");
        }
        
        /// <summary>
        /// Contains no statements, so rolling back this migration does not bring the deleted rows
        /// back.
        /// </summary>
        public override void Down()
        {
        }
    }
}
