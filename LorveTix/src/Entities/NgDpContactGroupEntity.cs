namespace LorveTix.Entities
{
    /// <summary>
    /// Not a table: the JSON shape stored in <see cref="NgDpContactPoint.ContactGroups" />. The
    /// short names are the ones stored data holds: N name, V visible, P parent.
    /// </summary>
    public class NgDpContactGroupEntity
    {
        public string N { get; set; }
        public bool? V { get; set; }
        public NgDpContactGroupEntity P { get; set; }
    }
}
