namespace LorveTix.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-30610")]
    public sealed partial class AddPublicEboksRegisterSysidToMailbox : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddPublicEboksRegisterSysidToMailbox));
        
        string IMigrationMetadata.Id
        {
            get { return "201905191931250_AddPublicEboksRegisterSysidToMailbox"; }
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
