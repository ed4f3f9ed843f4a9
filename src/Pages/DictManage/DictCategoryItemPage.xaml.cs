/*
 * Shows the online dictionaries of one category that have no saved setting under their id, and
 * opens a detail page for the one tapped. OnNavigatedTo reads the category and online list from
 * the navigation parameter, filters them into a static collection, then binds that collection to
 * the list view. Item clicks forward the chosen entry to the detail page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using Quavefen.Common;
using Quavefen.PrivateRes;
using libdict;

namespace Quavefen.Pages.DictManage
{
    public sealed partial class DictCategoryItemPage : Page
    {
        /// <summary>
        /// Static, so it is shared by every instance and outlives navigation; once filled, later
        /// visits reuse it unchanged.
        /// </summary>
        public static readonly ObservableCollection<QuaveFenInfo> ItemSourceList = new ObservableCollection<QuaveFenInfo>();
        private readonly NavigationHelper _navigationHelper;

        public DictCategoryItemPage()
        {
            this.InitializeComponent();
            this.NavigationCacheMode = NavigationCacheMode.Required;
            _navigationHelper = new NavigationHelper(this, false);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            var parameter = e.Parameter;
            // With no parameter, the header and list keep their previous state.
            if (parameter == null)
            {
                return;
            }
            // The cast and both key lookups throw if the parameter is not this dictionary shape or
            // lacks either key.
            var pDict = (Dictionary<string, object>)parameter;
            var category = pDict["dictmanage_category"];

            FirstPivotItem.Header = category;
            var onlineList = (ObservableCollection<QuaveFenInfo>)pDict["dictmanage_onlinelist"];

            // The header is already updated, but a non-empty list is never refilled or refiltered.
            if (ItemSourceList.Count != 0)
            {
                return;
            }

            if (onlineList != null)
            {
                foreach (var pQuaveFenInfo in onlineList)
                {
                    // Object.Equals matches strings by value and tolerates a null category.
                    if (Object.Equals(pQuaveFenInfo.Category, category))
                    {
                        var appSettingsValue = App.RetrieveSettings(pQuaveFenInfo.DicId.ToString());
                        // 没有安装的词典才显示
                        if (appSettingsValue == null)
                        {
                            ItemSourceList.Add(pQuaveFenInfo);
                        }
                    }
                }
            }

            this.RefreshListView();
        }

        private async void RefreshListView()
        {
            // Binding runs through the page's dispatcher.
            await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
            {
                CategoryListItemListView.ItemsSource = ItemSourceList;
            });
        }

        private void ListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            var pQuaveFenInfo = (QuaveFenInfo)e.ClickedItem;

            // The detail page reads the entry under this key.
            var parameters = new Dictionary<string, Object>()
                             {
                                 { "dictmanage_intent_dictinfo", pQuaveFenInfo }
                             };
            PhoneAppUtils.StartPushDictInfoDetailPageAction(this, parameters);
        }
    }
}
