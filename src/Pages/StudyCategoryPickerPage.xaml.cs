/*
 * Lists the word books from the shared library, with the default one preselected. Tapping a book
 * adds the word given by the navigation parameters to that book with a star rating, then goes
 * back. OnNavigatedTo stores the word's list item and dictionary index from the parameter
 * dictionary. The click handler needs both, and it writes the rating it used back into the list
 * item.
 */
using System;
using System.Collections.Generic;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using Quavefen.Common;
using libdict;

namespace Quavefen.Pages
{
    /// <summary>
    /// Lists the user's word books, the default one selected; the word goes into the one picked.
    /// </summary>
    public sealed partial class StudyCategoryPickerPage : Page
    {
        private readonly NavigationHelper _navigationHelper;

        private EuCustomizeListItem _customizeListItem;
        private EuDBIndex _currentEuDbIndex;

        public StudyCategoryPickerPage()
        {
            InitializeComponent();
            _navigationHelper = new NavigationHelper(this, false);
            PageTitleTextBlock.Text = LocalizedStrings.PageAddStudyWordChoseGroup;
            EmptyContenTextBlock.Text = LocalizedStrings.EmptyTips;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            var param = (Dictionary<String, Object>)e.Parameter;
            // Both keys must be present, or the indexer throws. Each value may be null, because
            // these casts pass null through.
            _customizeListItem = (EuCustomizeListItem)param["query_intent_item_info"];
            _currentEuDbIndex = (EuDBIndex)param["query_intent_dbindex"];

            var categories = new List<EuCategoryItem>();
            // GetCategoryList fills the list it is given rather than returning a new one.
            App.ShareQuavefenLibs().GetCategoryList(categories);
            var defaultId = App.ShareQuavefenLibs().GetDefaultCategoryId();
            CategoryListView.ItemsSource = categories;
            // FindIndex gives -1 when no book has the default id, and that selects nothing.
            CategoryListView.SelectedIndex = categories.FindIndex(item => item.Catid == defaultId);
            EmptyContenTextBlock.Visibility = categories.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void CategoryListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            var item = e.ClickedItem as EuCategoryItem;
            // Without a dictionary index there is no word to add, so the tap is ignored.
            if (item == null || _currentEuDbIndex == null) return;
            // A word already studied keeps its star level; a new one starts at one star.
            var rating = _customizeListItem != null && _customizeListItem.Rating > 0 ? _customizeListItem.Rating : 1;
            App.ShareQuavefenLibs().AddStudyRating(_currentEuDbIndex, rating, item.Catid);
            if (_customizeListItem != null)
            {
                // The rating is written back so the page holding this item shows it without
                // reloading.
                _customizeListItem.Rating = rating;
            }
            _navigationHelper.GoBack();
        }
    }
}
