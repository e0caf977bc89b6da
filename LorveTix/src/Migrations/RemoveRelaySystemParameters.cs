/*
 * Deletes the SystemParameters rows whose ParameterType is 117 or 118, in one statement.
 */
namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RemoveRelaySystemParameters : DbMigration
    {
        public override void Up()
        {
            Sql("DELETE FROM SystemParameters WHERE ParameterType=117 OR ParameterType=118");
        }
        
        /// <summary>
        /// Down does nothing, so the deleted rows stay gone after a rollback.
        /// </summary>
        public override void Down()
        {
        }
    }
}
