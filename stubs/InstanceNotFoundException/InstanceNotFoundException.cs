// Stand-in for System.Management.Instrumentation.InstanceNotFoundException of the .NET Framework
// (System.Management.dll), which .NET 10 and the System.Management package do not have. Only what
// DralaLix/src/WorkManager.cs calls: an exception built from a message.
namespace System.Management.Instrumentation
{
    /// <summary>
    /// Thrown when a requested instance cannot be found.
    /// </summary>
    public class InstanceNotFoundException : Exception
    {
        public InstanceNotFoundException(string message) : base(message)
        {
        }
    }
}
