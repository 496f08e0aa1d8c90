using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace CSPlatform
{
    /// <summary>
    /// The main page: its content is the MediaElement named "media" that sounds play through.
    /// </summary>
    public class MainPage : PhoneApplicationPage
    {
        public MainPage()
        {
            Content = new MediaElement { Name = "media" };
        }
    }
}
