/*
 * Deletes every SystemParameters row whose ParameterType is 104.
 */
namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class InsureRemovedTlsSettingIsNotInDb : DbMigration
    {
        public override void Up()
        {
            Sql("DELETE FROM SystemParameters WHERE ParameterType=104");
        }
        
        /// <summary>
        /// Down is empty, so rolling back does not restore the deleted rows.
        /// </summary>
        public override void Down()
        {
        }
    }
}
