namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class AddForwardRule : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddForwardRule));
        
        string IMigrationMetadata.Id
        {
            get { return "202201300648340_AddForwardRule"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
