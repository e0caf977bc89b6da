namespace LorveTix.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class WebAddInRestUrlNotGeneral : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(WebAddInRestUrlNotGeneral));
        
        string IMigrationMetadata.Id
        {
            get { return "202402120729004_WebAddInRestUrlNotGeneral"; }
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
