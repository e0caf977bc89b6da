namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class NewMailAddressField : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(NewMailAddressField));
        
        string IMigrationMetadata.Id
        {
            get { return "201402211453221_NewMailAddressField"; }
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
