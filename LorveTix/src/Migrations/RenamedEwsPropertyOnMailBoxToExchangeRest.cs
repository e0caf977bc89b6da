/*
 * Replaces the MailBoxes flag UseEwsInsteadOfImap with UseExchangeRestInsteadOfImap while keeping
 * each row's value. Rollback reverses the swap, and both directions follow the same order: add,
 * copy, drop.
 */
namespace LorveTix.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class RenamedEwsPropertyOnMailBoxToExchangeRest : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(RenamedEwsPropertyOnMailBoxToExchangeRest));
        
        string IMigrationMetadata.Id
        {
            get { return "201911301624171_RenamedEwsPropertyOnMailBoxToExchangeRest"; }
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
            // The new column must exist, with a default, before the copy. It is non-nullable, so
            // existing rows need a value.
            AddColumn("dbo.MailBoxes", "UseExchangeRestInsteadOfImap", c => c.Boolean(nullable: false, defaultValue: false));
            Sql("Update MailBoxes set UseExchangeRestInsteadOfImap=UseEwsInsteadOfImap");
            // Dropping the old column only after the UPDATE keeps the values; dropping it first
            // would leave every row false.
            DropColumn("dbo.MailBoxes", "UseEwsInsteadOfImap");
        }
        
        public override void Down()
        {
            AddColumn("dbo.MailBoxes", "UseEwsInsteadOfImap", c => c.Boolean(nullable: false, defaultValue: false));
            Sql("Update MailBoxes set UseEwsInsteadOfImap=UseExchangeRestInsteadOfImap");
            DropColumn("dbo.MailBoxes", "UseExchangeRestInsteadOfImap");
        }
    }
}
