// Stand-in for System.Windows.Threading.Dispatcher and DispatcherPriority (WPF), written from the
// callers in RentaRex. Without a UI thread and its message loop the queued work runs at once
// on the calling thread.
namespace System.Windows.Threading
{
    public enum DispatcherPriority
    {
        Background
    }

    public class Dispatcher
    {
        public void BeginInvoke(DispatcherPriority priority, Delegate method)
        {
            method.DynamicInvoke();
        }
    }
}
