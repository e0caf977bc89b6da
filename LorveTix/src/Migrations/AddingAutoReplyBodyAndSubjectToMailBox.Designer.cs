namespace LorveTix.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class AddingAutoReplyBodyAndSubjectToMailBox : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddingAutoReplyBodyAndSubjectToMailBox));
        
        string IMigrationMetadata.Id
        {
            get { return "201407301324379_AddingAutoReplyBodyAndSubjectToMailBox"; }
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
