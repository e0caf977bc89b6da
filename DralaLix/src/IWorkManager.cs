/*
 * Declares a generic Execute that takes and returns a reference-type task.
 */
namespace DralaLix
{
    public interface IWorkManager
    {
        T Execute<T>(T worktask) where T : class;
    }
}
