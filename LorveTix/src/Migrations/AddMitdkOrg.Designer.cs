namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class AddMitdkOrg : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddMitdkOrg));
        
        string IMigrationMetadata.Id
        {
            get { return "202302251033295_AddMitdkOrg"; }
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
