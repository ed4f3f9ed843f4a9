/*
 * Shows an online list of review books in a semantic zoom view. The constructor starts the load,
 * so the request runs each time the page is constructed rather than on navigation.
 * LoadPageDataAction shows a progress ring and runs the HTTP API call on a background task. The
 * API's callback then moves to the UI thread to bind the result to a grouped collection view
 * source.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Quavefen.Common;
using Quavefen.Entity;
using libdict;
using Quavefen.QuavefenApi;
using Quavefen.Support;

namespace Quavefen.Pages.Review
{
    public sealed partial class ReviewBookOnlineListPage : Page
    {
        private readonly NavigationHelper _navigationHelper;

        public ReviewBookOnlineListPage()
        {
            this.InitializeComponent();
            _navigationHelper = new NavigationHelper(this, false);
            FirstPivotItem.Header = "Online List page";
            LoadPageDataAction();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        private void ListView_ItemClick(object sender, ItemClickEventArgs e)
        {
        }

        private void LoadPageDataAction()
        {
            LoadProgressRing.Visibility = Visibility.Visible;
            // The callback is handed to an API call started on a pool thread, so control updates
            // go through the Dispatcher.
            QuavefenHttpApi.RequestDoneDelegate callbackDelegate = async (result) =>
            {
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    App.WpLog(result);

                    LoadProgressRing.Visibility = Visibility.Collapsed;
                    CvsListSource.Source = result;

                    // The zoomed-out view lists the view source's group headers, and it is set
                    // only when it is a ListViewBase.
                    ListViewBase zoomedOutView = SemanticZoom.ZoomedOutView as ListViewBase;
                    if (zoomedOutView != null)
                    {
                        zoomedOutView.ItemsSource = CvsListSource.View.CollectionGroups;
                    }

                    // The semantic zoom becomes visible only after data is bound.
                    SemanticZoom.Visibility = Visibility.Visible;
                });
            };

            // Task.Start schedules the API call on the thread pool, so the constructor returns
            // without waiting for it.
            var task = new Task(() =>
            {
                QuavefenHttpApi.LoadReviewBookOnlineListAction(callbackDelegate);
            });
            task.Start();
        }
    }
}
