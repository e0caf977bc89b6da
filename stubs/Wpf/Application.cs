// Stand-in for System.Windows.Application (WPF), written from the callers in RentaRex.
// Nothing in this program creates an Application, so Current stays null and the view models
// raise their notifications directly, as their code does without one.
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
            Dispatcher = new Dispatcher();
        }

        /// <summary>The application created last, or null when none was created.</summary>
        public static Application Current { get; private set; }

        public Dispatcher Dispatcher { get; }
    }
}
