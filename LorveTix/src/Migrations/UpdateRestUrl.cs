/*
 * Overwrites, through raw SQL, the Value of the SystemParameters row whose ParameterType is 30
 * with a fixed URL.
 */
namespace LorveTix.Migrations {
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class UpdateRestUrl : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(UpdateRestUrl));
        
        string IMigrationMetadata.Id
        {
            get { return "201912261808447_UpdateRestUrl"; }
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
            // Every row with that ParameterType is updated; if none exists, nothing is inserted.
            Sql("UPDATE SystemParameters SET Value='https://rest.gateway.example' WHERE ParameterType=30");
        }
        
        /// <summary>
        /// Contains no statements, so rolling back keeps the new Value.
        /// </summary>
        public override void Down()
        {
        }
    }
}
