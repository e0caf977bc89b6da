/*
 * Copies the Default customer's value of parameter type 243 into a separate row for every other
 * customer; Down removes those rows.
 */
namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class WebAddInApiResourceNotGeneral : DbMigration
    {
        public override void Up()
        {
            // The left join plus the is-not-null check behaves as an inner join: with no Default
            // row of type 243, no rows are inserted.
            Sql(@"INSERT INTO SystemParameters (ParameterType, Customer, Value)
SELECT 243, customer.Alias, spgeneral.Value
FROM CustomerConfigurations customer
LEFT JOIN SystemParameters spgeneral on spgeneral.ParameterType=243 and spgeneral.Customer = 'Default'
WHERE customer.Alias!='Default' and spgeneral.Customer is not null",false);
        }
        
        public override void Down()
        {
            // Rows of type 243 owned by Default are kept, so Down restores the shared-only setup.
            Sql("DELETE FROM SystemParameters WHERE ParameterType=243 and Customer !=  'Default'", false);
        }
    }
}
