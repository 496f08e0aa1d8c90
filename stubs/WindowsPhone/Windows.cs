// Stands in for the Windows Phone runtime: the System.Windows application, elements, events and
// the UI thread's dispatcher, with the members that the platform layer calls.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }

        public Application()
        {
            Current = this;
        }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();

        public System.Windows.Threading.Dispatcher Dispatcher { get; } = new System.Windows.Threading.Dispatcher();
    }

    public class UIElement
    {
    }

    public class FrameworkElement : UIElement
    {
        public string Name { get; set; }

        // Nothing unloads an element here, so no handler is kept.
        public event RoutedEventHandler Unloaded { add { } remove { } }

        public virtual object FindName(string name)
        {
            return name == Name ? this : null;
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// One UI thread that runs the queued actions in order.
    /// </summary>
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> m_queue = new BlockingCollection<Action>();
        private readonly Thread m_thread;

        public Dispatcher()
        {
            m_thread = new Thread(Run) { IsBackground = true, Name = "UI thread" };
            m_thread.Start();
        }

        public void BeginInvoke(Action action)
        {
            m_queue.Add(action);
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == m_thread;
        }

        private void Run()
        {
            foreach (Action action in m_queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
            }
        }
    }
}

namespace System.Windows.Ink
{
    public class Stroke
    {
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard
    {
    }
}
