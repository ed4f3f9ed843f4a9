/*
 * Shows online dictionary categories from the API, lets the user filter the online dictionaries by
 * keyword, and lists background downloads in a second pivot item. OnNavigatedTo reads two order
 * collections from the navigation parameter and passes them to InitPageListAction, whose callback
 * stores the category and online lists and shows category mode. ShowListViewModel switches the one
 * ListView between a category template and a search-result template and keeps the static
 * IsSearching flag, the search box and the app-bar button in step. When the page loads, active
 * downloads are rediscovered with DownloadProgress as the progress handler, which updates or
 * finishes the matching entries in App.ViewModel.downloadDictList.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking.BackgroundTransfer;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Markup;
using Windows.Foundation;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Quavefen.Common;
using Quavefen.QuavefenApi;
using Quavefen.PrivateRes;
using Quavefen.Support.UI;
using Quavefen.ViewModels;
using libdict;

namespace Quavefen.Pages.DictManage {
public sealed partial class DictCategoryListPage : Page, IComponentConnector {
   private readonly NavigationHelper _navigationHelper;
   private ObservableCollection < QuaveFenInfo > _onLineList = new ObservableCollection < QuaveFenInfo > ();
   private List < DictCategoryItemModel > _categoryList;
   /// <summary>
   /// Static, so it outlives this page instance; OnNavigatedTo reads it to decide whether to
   /// reload.
   /// </summary>
   public static bool IsSearching;
   private static CancellationTokenSource _cts;

   /// <summary>
   /// Created on first use and then shared by every caller, because the field is static.
   /// </summary>
   public static CancellationTokenSource GetCts() {
    if (_cts == null) _cts = new CancellationTokenSource();
    return _cts;
   }

   public DictCategoryListPage() {
    InitializeComponent();
    _navigationHelper = new NavigationHelper(this, false);
    Loaded += PageLoaded;
   }

   public NavigationHelper NavigationHelper {
    get {
     return _navigationHelper;
    }
   }

   private void InitPageListAction(ObservableCollection < QuaveFenInfo > exp, ObservableCollection < QuaveFenInfo > sp) {
    ProgressBar.Visibility = Visibility.Visible;
    // The callback may run off the UI thread, so all control and field updates are marshalled to
    // the dispatcher. A null result only hides the progress bar and leaves the lists as they are.
    var innerTask = new Task(() => QuavefenHttpApi.GetOnlineListAction(exp, sp, async result => {
     await
     Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
      () => {
       ProgressBar.Visibility = Visibility.Collapsed;
       if (result == null) return;
       var data = (Dictionary < String, Object > ) result;
       // The result dictionary must hold both keys with exactly these types, or the cast or lookup
       // throws inside the dispatcher callback.
       _categoryList = (List < DictCategoryItemModel > ) data["dictmanage_categorylist"];
       _onLineList = (ObservableCollection < QuaveFenInfo > ) data["dictmanage_onlinelist"];
       ShowListViewModel(ListMode.CategoryList);
      });
    }));
    innerTask.Start();
   }

   protected override void OnNavigatedTo(NavigationEventArgs e) {
    // Returning from a detail page opened from search results finds IsSearching still true, so the
    // lists are not fetched again and the search view stays as it was.
    if (e.Parameter == null || IsSearching) {
     return;
    }
    var dictInfos = (Dictionary < String, Object > ) e.Parameter;
    var expOrder = (ObservableCollection < QuaveFenInfo > ) dictInfos["dictmanage_intent_expOrder"];
    var speechOrder = (ObservableCollection < QuaveFenInfo > ) dictInfos["dictmanage_intent_speechOrder"];
    InitPageListAction(expOrder, speechOrder);
   }

   private void CategoryList_ItemClick(object sender, ItemClickEventArgs e) {
    // The mode is read from the current template rather than from IsSearching.
    if (OnlineDictListView.ItemTemplate == SearchResultDataTemplate) {
     var search = e.ClickedItem as QuaveFenInfo;
     if (search == null) return;
     // Stays true while the detail page is open so that coming back skips the reload in
     // OnNavigatedTo.
     IsSearching = true;
     var data = new Dictionary < string, object > {
      {
       "dictmanage_intent_dictinfo", search
      }
     };
     PhoneAppUtils.StartPushDictInfoDetailPageAction(this, data);
    } else {
     IsSearching = false;
     var dictCat = e.ClickedItem as DictCategoryItemModel;
     if (dictCat == null) return;
     var data = new Dictionary < string, object > {
      {
       "dictmanage_category", dictCat.CategoryName
      }, {
       "dictmanage_onlinelist", _onLineList
      }
     };
     // The item page's static source list is emptied before navigating so entries from an earlier
     // category do not remain.
     DictCategoryItemPage.ItemSourceList.Clear();
     App.StartPageAction(this, typeof(DictCategoryItemPage), data);
    }
   }

   private List < QuaveFenInfo > SearchKeyInList(IEnumerable < QuaveFenInfo > list, String keyWord) {
    // Matching uses string.Contains, so it is case-sensitive; an item with a null Name or Category
    // throws here.
    return list.Where(info => info.Name.Contains(keyWord) || info.Category.Contains(keyWord)).ToList();
   }

   private void AppBarSearch_OnClick(object sender, RoutedEventArgs e) {
    // Acts as a toggle: in search mode the button returns to the categories, otherwise it opens
    // search.
    ShowListViewModel(IsSearching ? ListMode.CategoryList : ListMode.SearchList);
   }

   private void RefreshBarAction(bool showSearch) {
    AppBarSearch.Icon = showSearch ? new SymbolIcon(Symbol.Cancel) : new SymbolIcon(Symbol.Find);
    AppBarSearch.Label = showSearch ? LocalizedStrings.ApplicationBarButtonCancel : LocalizedStrings.ApplicationBarDictSearch;
   }

   private void SearchBox_OnGotFocus(object sender, RoutedEventArgs e) {
    ((TextBox) sender).SelectAll();
   }

   private void SearchBox_OnTextChanged(object sender, TextChangedEventArgs e) {
    var keyWord = SearchBox.Text;
    // Empty or whitespace-only text leaves the previous results in the list.
    if (keyWord.Trim().Length == 0) return;
    OnlineDictListView.ItemsSource = SearchKeyInList(_onLineList, keyWord);
   }

   private void SetPanelVisib(bool vis) {
    SearchBox.Visibility = vis ? Visibility.Visible : Visibility.Collapsed;
   }

   private void ShowListViewModel(ListMode model) {
    switch (model) {
    case ListMode.CategoryList:
     IsSearching = false;
     // The source is cleared before the template changes. In search mode it then stays empty until
     // text is typed into the search box.
     OnlineDictListView.ItemsSource = null;
     OnlineDictListView.ItemTemplate = CategoryDataTemplate;
     OnlineDictListView.ItemsSource = _categoryList;
     break;
    case ListMode.SearchList:
     IsSearching = true;
     OnlineDictListView.ItemsSource = null;
     OnlineDictListView.ItemTemplate = SearchResultDataTemplate;
     // Brings the pivot back to index 0, where the list is shown.
     MPivot.SelectedIndex = 0;
     break;
    }
    // The search box is visible only in search mode, and the app-bar button shows Cancel while
    // searching and Find otherwise.
    SetPanelVisib(model == ListMode.SearchList);
    RefreshBarAction(IsSearching);
   }

   private void MPivot_OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
    switch (MPivot.SelectedIndex) {
    case 0:
     break;
    case 1:
     // Index 1 is the download pivot item; its source is bound each time that item is selected.
     DownloadListView.ItemsSource = App.ViewModel.downloadDictList;
     break;
    }
   }

   private async void PageLoaded(object sender, RoutedEventArgs e) {
    try {
     // Failures in discovering downloads are logged and do not reach the UI.
     await LoadActiveDownloadsAsync();
    } catch (Exception exc) {
     App.WpLog(exc);
    }
   }

   private async Task LoadActiveDownloadsAsync() {
    await
    QuavefenHttpApi.DiscoverActiveDownloadsAsync(GetCts(),
     new Progress < DownloadOperation > (DownloadProgress));
   }

   public static async void DownloadProgress(DownloadOperation download) {
    try {
     // Starts at 100 for a completed transfer and at 0 otherwise.
     double percent = download.Progress.Status == BackgroundTransferStatus.Completed ? 100 : 0;
     if (download.Progress.TotalBytesToReceive > 0) {
      // Integer division: both byte counts are unsigned 64-bit, so the percent is truncated before
      // widening to double (e.g. 999 of 1000 bytes gives 99, not 99.9). While the size is unknown
      // the value stays 0, or 100 once the download has completed.
      percent = download.Progress.BytesReceived * 100 / download.Progress.TotalBytesToReceive;
     }
     string status = null;
     switch (download.Progress.Status) {
     case BackgroundTransferStatus.Running:
      status = string.Format(LocalizedStrings.GetText("Download_Status_1"), percent);
      break;
     case BackgroundTransferStatus.PausedByApplication:
      status = LocalizedStrings.GetText("Download_Status_2");
      break;
     case BackgroundTransferStatus.PausedCostedNetwork:
      status = LocalizedStrings.GetText("Download_Status_3");
      break;
     case BackgroundTransferStatus.PausedNoNetwork:
      status = LocalizedStrings.GetText("Download_Status_4");
      break;
     case BackgroundTransferStatus.Error:
      status = LocalizedStrings.GetText("Download_Status_5");
      break;
     }
     // Matches the download by comparing the operation reference. At most one item is handled, and
     // the break right after Remove stops the enumeration, so removing during the foreach does not
     // throw.
     foreach (var item in App.ViewModel.downloadDictList) {
      if (item.operation == download) {
       if (percent >= 100) {
        App.ShowTextToast(string.Format(LocalizedStrings.DictManageDownloadFinish, item.DownloadFileName), true);
        // Removes the last five characters of the result file name. What remains must parse as an
        // Int64, or the exception is caught below and logged.
        string fileName = download.ResultFile.Name.Substring(
         0, download.ResultFile.Name.Length - 5);
        // The same trimmed name is then used to remove the stored setting.
        DictInfoDetailPage.DownloadCompleteDelegate(Int64.Parse(fileName));
        App.ViewModel.downloadDictList.Remove(item);
        App.RemoveSetting(fileName);
       } else {
        // Any status other than the five handled above leaves status null.
        item.Percent = percent;
        item.DownloadStatus = status;
       }
       break;
      }
     }
    } catch (Exception e) {
     App.WpLog(e);
    }
   }

   private void ListView_OnHolding(object sender, HoldingRoutedEventArgs e) {
    QuavefenUiHelper.ShowMenuAction(sender, e);
   }

   private enum ListMode {
    CategoryList,
    SearchList
   }
  }
}
