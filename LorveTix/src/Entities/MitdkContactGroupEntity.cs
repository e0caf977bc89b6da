namespace LorveTix.Entities
{
    /// <summary>
    /// Not a table: the JSON shape stored in <see cref="MitdkContactPointEntity.ContactGroups" />.
    /// The short names are the ones stored data holds: N name, V visible, P parent.
    /// </summary>
    public class MitdkContactGroupEntity
    {
        public string N { get; set; }
        public bool? V { get; set; }
        public MitdkContactGroupEntity P { get; set; }
    }
}
