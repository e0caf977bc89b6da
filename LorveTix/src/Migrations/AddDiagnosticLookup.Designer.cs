namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class AddDiagnosticLookup : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddDiagnosticLookup));
        
        string IMigrationMetadata.Id
        {
            get { return "202208071027271_AddDiagnosticLookup"; }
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
