/*
 * Deletes the SystemParameters rows with ParameterType 99.
 */
namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RemoveSystemParameter99 : DbMigration
    {
        public override void Up()
        {
            Sql("DELETE FROM SystemParameters WHERE ParameterType=99");
        }
        
        /// <summary>
        /// Down is left empty, so a rollback cannot bring back the deleted rows.
        /// </summary>
        public override void Down()
        {
        }
    }
}
