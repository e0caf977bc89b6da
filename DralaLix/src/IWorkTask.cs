/*
 * Declares a unit of work run by a parameterless Execute returning nothing.
 */
namespace DralaLix
{
    public interface IWorkTask
    {
        void Execute();
    }
}
