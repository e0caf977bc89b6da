/*
 * Adds a nullable ValidFrom DateTime column to TunnelMailBoxes and drops it on rollback.
 */
namespace LorveTix.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class AddValidFromToTunnelmail : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddValidFromToTunnelmail));
        
        string IMigrationMetadata.Id
        {
            // The numeric prefix of this Id orders this migration among the others.
            get { return "201907201114280_AddValidFromToTunnelmail"; }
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
            // DateTime() with no arguments is nullable, so existing tunnel mailboxes get NULL and
            // no default value is needed.
            AddColumn("dbo.TunnelMailBoxes", "ValidFrom", c => c.DateTime());
        }
        
        public override void Down()
        {
            // Rolling back discards every stored ValidFrom value.
            DropColumn("dbo.TunnelMailBoxes", "ValidFrom");
        }
    }
}
