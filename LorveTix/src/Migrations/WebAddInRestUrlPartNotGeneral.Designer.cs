namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class WebAddInRestUrlPartNotGeneral : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(WebAddInRestUrlPartNotGeneral));
        
        string IMigrationMetadata.Id
        {
            get { return "202211061141319_WebAddInRestUrlPartNotGeneral"; }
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
