/*
 * Builds a grouped list of review book choices and shows it in a semantic zoom view. The
 * constructor starts a background task that collects the groups and then hands them to the UI
 * thread for binding. Clicking any item calls the static handler and navigates back, and the
 * button opens the online book list page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using Quavefen.Common;
using Quavefen.Entity;
using libdict;

namespace Quavefen.Pages.Review
{
    public sealed partial class ReviewBookSelectPage
    {
        private readonly NavigationHelper _navigationHelper;

        /// <summary>
        /// Static, so it is shared by every instance of the page and set from outside it; while it
        /// is null, item clicks do nothing.
        /// </summary>
        public static App.ReviewBookCategorySelectEventHandler SelectBookDelegateHandler;

        public ReviewBookSelectPage()
        {
            InitializeComponent();

            _navigationHelper = new NavigationHelper(this, false);
            FirstPivotItem.Header = "选择复习课本";
            LoadPageDataListAction();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            
        }

        #region 事件处理

        private void ListView_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectBookDelegateHandler == null) return;
            // The clicked item is not passed on, so the handler always receives 0.
            SelectBookDelegateHandler(0);
            _navigationHelper.GoBack();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            App.StartPageAction(this, typeof (ReviewBookOnlineListPage), null);
        }

        #endregion

        #region 载入数据
        /// <summary>
        /// 页面获得的是分组数据
        /// </summary>
        private void LoadPageDataListAction()
        {
            var loadTask = new Task(async () =>
            {
                var tempList = new List<StudyWordGroup<string>>();

                // Groups are added in this order: local downloads, the user's word lists, then
                // dictionaries.
                var tempGroup = new StudyWordGroup<string> {Key = "LocalDownload"};

                for (var i = 0; i < 5; i++)
                {
                    tempGroup.Add("test item " + i);
                }

                tempList.Add(tempGroup);

                tempGroup = new StudyWordGroup<string> { Key = "My wordList"};
                var wordBooks = new List<EuCategoryItem>();
                App.ShareQuavefenLibs().GetCategoryList(wordBooks);
                // Only category names are kept, and they are stored as objects in the group.
                tempGroup.AddRange(wordBooks.Select(categoryItem => categoryItem.Name).Cast<object>());
                // An empty word-list group is left out, so the list can have two groups instead of
                // three.
                if (tempGroup.Count != 0)
                {
                    tempList.Add(tempGroup);
                }
               
                tempGroup = new StudyWordGroup<string> { Key = "Ex Dict" };

                for (var i = 0; i < 5; i++)
                {
                    tempGroup.Add("Dict " + i);
                }

                tempList.Add(tempGroup);

                // The task runs off the UI thread, so the binding sources are set through the
                // page's dispatcher.
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    CvsListSource.Source = tempList;
                    var listViewBase = SemanticZoom.ZoomedOutView as ListViewBase;
#pragma warning disable 618
                    // The zoomed-out view lists the group headers, so choosing one jumps to that
                    // group in the zoomed-in list.
                    if (listViewBase != null) listViewBase.ItemsSource = CvsListSource.View.CollectionGroups;
#pragma warning restore 618
                });
            });
            loadTask.Start();
        }

        #endregion
    }
}
