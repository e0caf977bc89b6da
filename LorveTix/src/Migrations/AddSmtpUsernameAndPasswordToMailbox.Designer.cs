namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class AddSmtpUsernameAndPasswordToMailbox : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddSmtpUsernameAndPasswordToMailbox));
        
        string IMigrationMetadata.Id
        {
            get { return "201702270705250_AddSmtpUsernameAndPasswordToMailbox"; }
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
