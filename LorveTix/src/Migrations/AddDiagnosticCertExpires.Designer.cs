namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class AddDiagnosticCertExpires : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddDiagnosticCertExpires));
        
        string IMigrationMetadata.Id
        {
            get { return "201705171052005_AddDiagnosticCertExpires"; }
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
