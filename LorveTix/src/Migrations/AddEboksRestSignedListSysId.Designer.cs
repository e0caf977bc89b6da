namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class AddEboksRestSignedListSysId : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddEboksRestSignedListSysId));
        
        string IMigrationMetadata.Id
        {
            get { return "201607191257201_AddEboksRestSignedListSysId"; }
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
