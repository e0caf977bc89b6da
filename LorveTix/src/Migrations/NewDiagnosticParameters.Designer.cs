namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class NewDiagnosticParameters : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(NewDiagnosticParameters));
        
        string IMigrationMetadata.Id
        {
            get { return "201404131510153_NewDiagnosticParameters"; }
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
