/*
 * Holds a size threshold in megabytes and an allowed attachment count, with no checks.
 */
namespace DorneNia.Types
{
    public class MemoLimitation
    {
        public double MemoSizeThresholdMb { get; set; }
        public int AllowedNumberOfAttachments { get; set; }
    }
}
