using System;
using System.Windows;

namespace CSPlatform
{
    /// <summary>
    /// Tells whether the caller is off the UI thread, and queues actions on it.
    /// </summary>
    public class UISynchronizationContext
    {
        public static readonly UISynchronizationContext Instance = new UISynchronizationContext();

        public bool InvokeRequired
        {
            get { return !Deployment.Current.Dispatcher.CheckAccess(); }
        }

        public void InvokeAsynchronously(Action action)
        {
            Deployment.Current.Dispatcher.BeginInvoke(action);
        }
    }
}
