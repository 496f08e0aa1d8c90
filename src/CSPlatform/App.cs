using System.Windows;
using Microsoft.Phone.Controls;

namespace CSPlatform
{
    /// <summary>
    /// The application: its root frame shows the main page.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            RootVisual = new PhoneApplicationFrame { Content = new MainPage() };
        }
    }
}
