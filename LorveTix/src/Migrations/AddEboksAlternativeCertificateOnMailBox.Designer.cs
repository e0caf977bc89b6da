namespace LorveTix.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-30610")]
    public sealed partial class AddEboksAlternativeCertificateOnMailBox : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddEboksAlternativeCertificateOnMailBox));
        
        string IMigrationMetadata.Id
        {
            get { return "201901131324076_AddEboksAlternativeCertificateOnMailBox"; }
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
