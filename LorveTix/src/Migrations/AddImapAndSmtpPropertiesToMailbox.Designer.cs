namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class AddImapAndSmtpPropertiesToMailbox : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddImapAndSmtpPropertiesToMailbox));
        
        string IMigrationMetadata.Id
        {
            get { return "201611091649445_AddImapAndSmtpPropertiesToMailbox"; }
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
