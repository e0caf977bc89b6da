namespace LorveTix.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-30610")]
    public sealed partial class AddEboksMaterialTypesToMailBox : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddEboksMaterialTypesToMailBox));
        
        string IMigrationMetadata.Id
        {
            get { return "201809220849035_AddEboksMaterialTypesToMailBox"; }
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
