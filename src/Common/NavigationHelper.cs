using Windows.Phone.UI.Input;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace Quavefen.Common
{
    /// <summary>
    /// Goes back through the frame of the page it was made for. Unless the page answers the
    /// hardware back button itself, the helper answers it while the page is loaded: it goes back
    /// when the frame can, and otherwise leaves the press to the system, which closes the app.
    /// </summary>
    public class NavigationHelper
    {
        private readonly Page _page;

        public NavigationHelper(Page page)
            : this(page, false)
        {
        }

        /// <param name="page">The page whose frame this helper navigates.</param>
        /// <param name="pageHandlesBackButton">True when the page listens to
        /// HardwareButtons.BackPressed itself, so the helper must leave the button alone.</param>
        public NavigationHelper(Page page, bool pageHandlesBackButton)
        {
            _page = page;
            if (!pageHandlesBackButton)
            {
                // Only the page on screen answers the button; a page left behind in the back
                // stack or the cache is unloaded and stops listening.
                _page.Loaded += (sender, e) => HardwareButtons.BackPressed += HardwareButtons_BackPressed;
                _page.Unloaded += (sender, e) => HardwareButtons.BackPressed -= HardwareButtons_BackPressed;
            }
        }

        public bool CanGoBack()
        {
            return _page.Frame != null && _page.Frame.CanGoBack;
        }

        public void GoBack()
        {
            if (CanGoBack())
            {
                _page.Frame.GoBack();
            }
        }

        private void HardwareButtons_BackPressed(object sender, BackPressedEventArgs e)
        {
            if (CanGoBack())
            {
                e.Handled = true;
                GoBack();
            }
        }
    }
}
