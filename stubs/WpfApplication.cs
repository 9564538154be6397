/*
 * Stand-in for WPF's Application and Dispatcher (System.Windows, System.Windows.Threading), which do
 * not run under Mono. It holds only what the library calls: Application.Current, there from the
 * first use as the tool's own application is while the library runs, and its Dispatcher, whose
 * Invoke runs the action at once on the calling thread.
 */
using System;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; } = new Application();

        public Threading.Dispatcher Dispatcher { get; } = new Threading.Dispatcher();
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        public void Invoke(Action callback)
        {
            callback();
        }
    }
}
