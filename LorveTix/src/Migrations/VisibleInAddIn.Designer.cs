namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class VisibleInAddIn : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(VisibleInAddIn));
        
        string IMigrationMetadata.Id
        {
            get { return "201604290610439_VisibleInAddIn"; }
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
