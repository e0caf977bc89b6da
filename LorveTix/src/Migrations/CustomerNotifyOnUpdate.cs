/*
 * Adds the non-nullable UpdateNotification flag to CustomerConfigurations and switches it on for
 * the configuration aliased 'default'; rollback drops the column.
 */
namespace LorveTix.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class CustomerNotifyOnUpdate : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(CustomerNotifyOnUpdate));

        string IMigrationMetadata.Id
        {
            get { return "202103262011062_CustomerNotifyOnUpdate"; }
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
            AddColumn("dbo.CustomerConfigurations", "UpdateNotification", c => c.Boolean(nullable: false));
            // This must run after AddColumn because the column has to exist first. Other rows keep
            // the false default added with the column, and if no row has Alias 'default' nothing
            // changes.
            Sql("Update CustomerConfigurations set UpdateNotification=1 where Alias='default'");
        }
        
        public override void Down()
        {
            DropColumn("dbo.CustomerConfigurations", "UpdateNotification");
        }
    }
}
