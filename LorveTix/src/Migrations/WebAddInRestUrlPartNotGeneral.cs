/*
 * Gives each non-Default customer its own copy of the Default value of system parameter 161; Down
 * deletes every non-Default row of that parameter.
 */
namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class WebAddInRestUrlPartNotGeneral : DbMigration
    {
        public override void Up()
        {
            // If no Default row exists, the null check filters out every customer and nothing is
            // inserted.
            Sql(@"INSERT INTO SystemParameters (ParameterType, Customer, Value)
SELECT 161, customer.Alias, spgeneral.Value
FROM CustomerConfigurations customer
LEFT JOIN SystemParameters spgeneral on spgeneral.ParameterType=161 and spgeneral.Customer = 'Default'
WHERE customer.Alias!='Default' and spgeneral.Customer is not null");
        }
        
        public override void Down()
        {
            Sql(@"DELETE FROM SystemParameters WHERE ParameterType=161 and Customer !=  'Default'");
        }
    }
}
