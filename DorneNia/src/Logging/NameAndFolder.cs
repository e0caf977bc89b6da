/*
 * Holds a name and a subfolder string; it has no behavior.
 */
namespace DorneNia.Logging
{
    public class NameAndFolder
    {
        public string Name { get; set; }
        public string SubFolder { get; set; }
        
    }
}
