/*
 * Removes all SystemParameters rows with ParameterType 57 through raw SQL.
 */
namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RemovedSystemParameterVerboseLogging : DbMigration
    {
        public override void Up()
        {
            Sql("delete from SystemParameters where ParameterType=57");
        }
        
        /// <summary>
        /// Down is empty, so a rollback restores nothing.
        /// </summary>
        public override void Down()
        {
        }
    }
}
