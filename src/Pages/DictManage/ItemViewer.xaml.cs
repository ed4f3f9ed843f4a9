using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using libdict;
using Quavefen.Support.UI;
using Windows.Foundation;

namespace Quavefen.Pages.DictManage
{
    public sealed partial class ItemViewer : UserControl
    {
        public QuaveFenInfo _item;
        public ItemViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the item and binds it, but hides the subinfo text and the switch until ShowTitle
        /// reveals them, so ShowTitle must follow this call on the same item.
        /// </summary>
        public void ShowPlaceholder(QuaveFenInfo item, int orientation)
        {
            _item = item;
            SubinfoTextBlock.Opacity = 0;
            ContentSwitchView.Opacity = 0;
            // Orientation 1 leaves a 20-pixel margin and any other value leaves 140; for example,
            // a 400-wide screen gives 380 or 260.
            StackPanel.Width = orientation == 1 ? QuavefenUiHelper.GetScreenBounds().Width - 20 : QuavefenUiHelper.GetScreenBounds().Width - 140;
            // The right panel gets 86 pixels less than the stack panel, so 380 becomes 294.
            RightPanel.Width = StackPanel.Width - 32 - 54;
            ContentSwitchView.DataContext = item;
            LeftBorder.DataContext = item;
            DictCateTextBlock.DataContext = item;
        }

        public void ShowTitle()
        {
            // A record count below 1 shows the localized online label; otherwise it shows the
            // record count and file size.
            SubinfoTextBlock.Text = _item.RecordCount < 1 ? LocalizedStrings.GetText("DictManage_Info_Online") : "词条:" + _item.RecordCount + " 文件：" + _item.FileSize;
            SubinfoTextBlock.Opacity = 1;
            ContentSwitchView.Opacity = 1;
            ContentSwitchView.IsOn = _item.Visible;
            ContentSwitchView.DataContext = _item;
        }

        public void ShowCategory()
        {

        }

        /// <summary>
        /// After this, _item is null until ShowPlaceholder runs again.
        /// </summary>
        public void ClearData()
        {
            _item = null;
            SubinfoTextBlock.ClearValue(TextBlock.TextProperty);
        }

        private void VisbToggleSwitch_OnToggled(object sender, RoutedEventArgs e)
        {
            // Writes the switch state back to the item's Visible flag.
            _item.Visible = ContentSwitchView.IsOn;
        }
    }
}
