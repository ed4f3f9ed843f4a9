/*
 * Shows the details of one dictionary passed in by navigation, and lets the user download it,
 * cancel a running download, or delete it. OnNavigatedTo fills the text fields and starts a
 * background check for an active download of this dictionary. It then sets up the command bar
 * through RefreshAppBar, which reads the download flag that the button handlers and the completion
 * handler change. Work started on pool threads touches controls only through the Dispatcher. The
 * static DownloadCompleteDelegate lets a finished download elsewhere switch the bar to Remove.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Networking.BackgroundTransfer;
using Windows.Storage;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using Quavefen.Common;
using Quavefen.QuavefenApi;
using Quavefen.Support;
using libdict;
using Quavefen.Support.UI;

namespace Quavefen.Pages.DictManage
{
    public sealed partial class DictInfoDetailPage
    {
        private readonly NavigationHelper _navigationHelper;
        /// <summary>
        /// The dictionary shown on this page. It stays null until OnNavigatedTo receives a
        /// parameter, which is why the background tasks and the completion handler check it first.
        /// </summary>
        private QuaveFenInfo _quaveFenInfo;
        /// <summary>
        /// True while this dictionary's download is running. The active-download check and the
        /// start path set it; cancel, completion or a failed start clear it. RefreshAppBar uses it
        /// to choose between the Download and Stop/Cancel forms of the button.
        /// </summary>
        private bool _currentDbIsDownloading;
        private bool _currentHasDownload;
        public static App.DownloadCompleteEventHandler DownloadCompleteDelegate;

        public DictInfoDetailPage()
        {
            InitializeComponent();

            _navigationHelper = new NavigationHelper(this, false);
            // The handler is static and shared by every instance; each new page takes the place
            // of the last one's, so pages left earlier are not kept alive by it. The page checks
            // the id against its own dictionary before touching its controls.
            DownloadCompleteDelegate = DownloadCompleteEvent;
        }

        /// <summary>
        /// Receives the finished download's id and ignores any id other than this page's
        /// dictionary. Control changes go through the Dispatcher so they run on the UI thread
        /// whichever thread calls this. The end state matches what RefreshAppBar gives a downloaded
        /// dictionary: Remove is shown and Download is hidden.
        /// </summary>
        private async void DownloadCompleteEvent(long dbId)
        {
            if (_quaveFenInfo != null && _quaveFenInfo.DicId == dbId)
            {
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    _currentDbIsDownloading = false;
                    CommandBar.Visibility = Visibility.Visible;
                    AppBarRemove.Visibility = Visibility.Visible;
                    AppBarDownload.Visibility = Visibility.Collapsed;
                });
            }
        }

        /// <summary>
        /// 导航到指定的页面时进行调用。
        /// <para>
        /// 此参数通常用于配置页面。
        /// </para>
        /// </summary>
        /// <param name="e">事件数据，其中非常重要的属性:
        /// <see cref="Windows.UI.Xaml.Navigation.NavigationEventArgs.Parameter" />
        /// 提供传递给<see cref="Frame.Navigate(Type, Object)" />
        /// 的导航参数，而
        /// <see cref="Windows.UI.Xaml.Navigation.NavigationEventArgs.SourcePageType" />
        /// 提供当前将导航到的页面。
        /// <see cref="Windows.UI.Xaml.Navigation.NavigationEventArgs.NavigationMode" />
        /// 提供导航方式，例如直接输入页、返回或者转发新页面。</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (e.Parameter == null) { return; }
            // The parameter must be a Dictionary<string, object> holding the key
            // "dictmanage_intent_dictinfo". Any other type throws at the cast, and a missing key
            // throws KeyNotFoundException.
            var navPara = (Dictionary<string, object>)e.Parameter;
            _quaveFenInfo = (QuaveFenInfo)navPara["dictmanage_intent_dictinfo"];
            if (_quaveFenInfo == null) { return; }

            DictNameTextBlock.Text = _quaveFenInfo.Name;
            DictVerTextBlock.Text = _quaveFenInfo.Version.ToString();
            if (string.IsNullOrEmpty(_quaveFenInfo.Category))
            {
                // The empty category is replaced on the object itself, so other readers of this
                // same instance also see the localized unknown text.
                _quaveFenInfo.Category = LocalizedStrings.GetText("DictManage_Info_Unknown");
            }
            DictCategoryTextBlock.Text = _quaveFenInfo.Category;
            // A record count of 0 is shown as unknown rather than as an empty dictionary.
            if (_quaveFenInfo.RecordCount == 0)
            {
                DictCountTextBlock.Text = LocalizedStrings.GetText("DictManage_Info_Unknown");
            }
            else
            {
                DictCountTextBlock.Text = _quaveFenInfo.RecordCount.ToString();
            }
            DictPrTextBlock.Text = _quaveFenInfo.IsOnlineDict
                ? LocalizedStrings.GetText("DictManage_Info_Online")
                : LocalizedStrings.GetText("DictManage_Info_Offline");
            DictFileSizeTextBlock.Text = _quaveFenInfo.FileSize;
            // '@' in the info text marks a line break, so "A@B" shows on two lines.
            DictInfoTextBlock.Text = _quaveFenInfo.Info.Replace("@", "\n");
            //查看是否正在下载此词典
            // ReSharper disable once MethodSupportsCancellation
            LoadActiveDownloadsAsync();
            // This runs at once, while the flag is still false. If the background check then finds
            // a running download, it switches the button to Stop by itself.
            RefreshAppBar();
        }

        private void AppBarDownload_OnClick(object sender, RoutedEventArgs e)
        {
            // While a download is running, the same button cancels it. The task is removed by
            // dictionary name and the flag is cleared here, so RefreshAppBar below shows Download
            // again.
            if (_currentDbIsDownloading)
            {
                QuavefenHttpApi.RemoveDownloadTaskByName(_quaveFenInfo.Name);
                _currentDbIsDownloading = false;
            }
            else
            {
                // The start runs in the background, so RefreshAppBar below still sees the old
                // state. The task calls RefreshAppBar again once it has set the flag.
                StartDownloadBackgroundTask();
            }
            RefreshAppBar();
        }

        private async void AppBarRemove_OnClick(object sender, RoutedEventArgs e)
        {
            if (await MessageBoxHelper.ShowAsync(
                LocalizedStrings.GetText("DictManage_Delete_Message"),
                LocalizedStrings.GetText("DictManage_Delete_Tips"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // ReSharper disable once MethodSupportsCancellation
                var task = new Task(async () =>
                {
                    try
                    {
                        // Deletion runs off the UI thread. GoBack is reached only if DeleteDict
                        // returns without throwing; a failure is logged and the page stays open.
                        App.ShareQuavefenLibs().DeleteDict(_quaveFenInfo.DicId);
                        await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                        {
                            _navigationHelper.GoBack();
                        });
                    }
                    catch (Exception ex)
                    {
                        App.WpLog(ex);
                    }
                });
                task.Start();
            }
        }

        private void RefreshAppBar()
        {
            //如果是在线词典
            if (_quaveFenInfo.DicPath.Contains("://"))
            {
                // An online dictionary is one whose path contains "://". It never shows Remove,
                // only Download or, while downloading, Stop with the cancel label.
                AppBarRemove.Visibility = Visibility.Collapsed;
                if (_currentDbIsDownloading)
                {
                    AppBarDownload.Icon = new SymbolIcon(Symbol.Stop);
                    AppBarDownload.Label = LocalizedStrings.ApplicationBarButtonCancel;
                    AppBarDownload.Visibility = Visibility.Visible;
                    return;
                }
                AppBarDownload.Visibility = Visibility.Visible;
                AppBarDownload.Icon = new SymbolIcon(Symbol.Download);
                AppBarDownload.Label = LocalizedStrings.ApplicationBarDictDownload;
                return;
            }
            //如果是内置词典
            if (_quaveFenInfo.DicId == QuavefenConstants.DictMainDicFileId || _quaveFenInfo.DicId <= 0 && _quaveFenInfo.DicId != QuavefenConstants.MainDbOnlineDownloadId)
            {
                // Built-in dictionaries hide the whole bar. They are the main dictionary id, or
                // any id at or below 0 other than MainDbOnlineDownloadId. Because && binds before
                // ||, that exclusion applies only to the "at or below 0" test.
                AppBarDownload.Visibility = Visibility.Collapsed;
                CommandBar.Visibility = Visibility.Collapsed;
                return;
            }
            //如果已经下载的词典
            AppBarDownload.Visibility = Visibility.Collapsed;
            // Every other case is a downloaded local dictionary, which can only be removed.
            CommandBar.Visibility = Visibility.Visible;
            AppBarRemove.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Returns at once and runs the check in a started Task. It looks for an active download
        /// whose Group equals the dictionary id as a string; for example, DicId 12 matches Group
        /// "12". On a match it sets the flag and turns the button into Stop/Cancel through the
        /// Dispatcher. Errors are swallowed, which leaves the bar as RefreshAppBar set it.
        /// </summary>
        private void LoadActiveDownloadsAsync()
        {
            try
            {
                // ReSharper disable once MethodSupportsCancellation
                var task = new Task(async () =>
                {
                    try
                    {
                        var downloads = QuavefenHttpApi.ActiveDownloads;
                        // ReSharper disable once PossibleMultipleEnumeration
                        if (downloads == null || downloads.Count <= 0) 
                            return;
                        if (_quaveFenInfo == null)
                            return;
                        // ReSharper disable once PossibleMultipleEnumeration
                        if (!downloads.Any(operation => Equals(operation.Group, _quaveFenInfo.DicId.ToString()))) return;
                        _currentDbIsDownloading = true;
                        await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                        {
                            AppBarDownload.Icon = new SymbolIcon(Symbol.Stop);
                            AppBarDownload.Label = LocalizedStrings.ApplicationBarButtonCancel;
                            AppBarDownload.Visibility = Visibility.Visible;
                        });
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                });
                task.Start();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        // ReSharper disable once InconsistentNaming
        private void StartDownloadBackgroundTask()
        {
            // ReSharper disable once MethodSupportsCancellation
            var task = new Task(async () =>
            {
                try
                {
                    if (_quaveFenInfo == null) return;
                    // This guard runs on a pool thread before the dispatcher hop. The flag is only
                    // set to true on the UI thread, so two quick clicks can both pass it; the
                    // second is stopped there.
                    if (_currentDbIsDownloading || _currentHasDownload) return;
                    await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        // This second check runs on the UI thread, where the flag is set, so only
                        // the first of two queued clicks starts a download.
                        if (_currentDbIsDownloading) return;
                        _currentDbIsDownloading = true;
                        // The shared cancellation source comes from DictCategoryListPage.GetCts,
                        // and DictCategoryListPage.DownloadProgress is the progress callback for
                        // this download.
                        QuavefenHttpApi.StartDownloadAction(_quaveFenInfo, DictCategoryListPage.GetCts(),
                            new Progress<DownloadOperation>(DictCategoryListPage.DownloadProgress));
                        App.ShowTextToast(string.Format(LocalizedStrings.DictManageDownloadStart, _quaveFenInfo.Name), true);
                        // Once the download starts, the dictionary is taken out of
                        // DictCategoryItemPage's shared item list.
                        DictCategoryItemPage.ItemSourceList.Remove(_quaveFenInfo);
                        RefreshAppBar();
                    });
                }
                catch (Exception)
                {
                    // Clearing the flag after a failure lets the next click try again.
                    _currentDbIsDownloading = false;
                }
            });
            task.Start();
        }
    }
}
