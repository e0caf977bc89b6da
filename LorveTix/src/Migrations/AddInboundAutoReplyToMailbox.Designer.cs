namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class AddInboundAutoReplyToMailbox : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddInboundAutoReplyToMailbox));
        
        string IMigrationMetadata.Id
        {
            get { return "201407112024205_AddInboundAutoReplyToMailbox"; }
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
