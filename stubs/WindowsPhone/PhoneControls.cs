// Stands in for the Windows Phone runtime: the application frame and its pages.
using System.Windows;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : FrameworkElement
    {
        public UIElement Content { get; set; }

        /// <summary>
        /// Finds the element of that name in the page's content.
        /// </summary>
        public override object FindName(string name)
        {
            FrameworkElement content = Content as FrameworkElement;
            return content != null ? content.FindName(name) : base.FindName(name);
        }
    }

    public class PhoneApplicationFrame : FrameworkElement
    {
        public object Content { get; set; }
    }
}
