// Stands in for the Windows Phone runtime: the phone number chooser. The pick is read from
// standard input as one line "display name,phone number"; an empty line or the end of input
// is a cancel.
using System;
using System.Windows;

namespace Microsoft.Phone.Tasks
{
    public class PhoneNumberChooserTask
    {
        public event EventHandler<PhoneNumberResult> Completed;

        /// <summary>
        /// Returns at once; the chooser runs on the UI thread.
        /// </summary>
        public void Show()
        {
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                string line = Console.In.ReadLine();
                PhoneNumberResult result = new PhoneNumberResult { TaskResult = TaskResult.Cancel };
                if (!string.IsNullOrEmpty(line))
                {
                    result.TaskResult = TaskResult.OK;
                    int comma = line.IndexOf(',');
                    result.DisplayName = comma < 0 ? null : line.Substring(0, comma);
                    result.PhoneNumber = line.Substring(comma + 1);
                }
                Completed?.Invoke(this, result);
            });
        }
    }

    public enum TaskResult
    {
        None,
        OK,
        Cancel
    }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; set; }
    }

    public class PhoneNumberResult : TaskEventArgs
    {
        public string PhoneNumber { get; set; }

        public string DisplayName { get; set; }
    }
}
