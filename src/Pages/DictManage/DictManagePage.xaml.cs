/*
 * Shows the installed dictionaries and speech dictionaries in two list views, lets the user
 * reorder them, and imports dictionary files from a folder the user picks. On arrival it loads
 * three ordering lists from the shared library object, and it writes them back when the page is
 * left and before the folder picker opens, so the three ObservableCollections carry the order
 * between load and save. Screen orientation chooses a visual state and a layout code that the item
 * renderer receives. Import finishes in the picker continuation: the folder is scanned, and if the
 * scan returns false the user may copy files with known dictionary extensions into local app
 * storage using chunked, transacted writes before the lists reload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.Storage;
using Windows.Storage.AccessCache;
using Windows.Storage.FileProperties;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using Quavefen.Common;
using Quavefen.Support.UI;
using libdict;

namespace Quavefen.Pages.DictManage
{
    public sealed partial class DictManagePage : IFolderPickerContinuable
    {
        /// <summary>
        /// 此字典保存了当前展示的字典的顺序，用于导出排序
        /// </summary>
        private readonly ObservableCollection<QuaveFenInfo> _expOrder =
            new ObservableCollection<QuaveFenInfo>();

        /// <summary>
        /// Loaded and saved together with the other two orders but bound to no list view here, so
        /// this page only passes it through.
        /// </summary>
        private readonly ObservableCollection<QuaveFenInfo> _mouseOrder =
            new ObservableCollection<QuaveFenInfo>();

        private readonly NavigationHelper _navigationHelper;
        private readonly ObservableCollection<QuaveFenInfo> _speechOrder =
            new ObservableCollection<QuaveFenInfo>();

        /// <summary>
        /// 1 for portrait and 2 for landscape, set in TransitionStoryboardState and handed to
        /// ShowPlaceholder; it stays 0 until that method first runs.
        /// </summary>
        private int _currentOrientation;

        public DictManagePage()
        {
            InitializeComponent();
            _navigationHelper = new NavigationHelper(this, false);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Sets the app bar buttons to match the current reorder mode before the lists load.
            RefreshAppBar();
            var displayInformation = DisplayInformation.GetForCurrentView();
            // The handler is removed in OnNavigatedFrom, so each visit adds one subscription and
            // leaving drops it.
            displayInformation.OrientationChanged += OnOrientationChanged;
            TransitionStoryboardState();
            RefreshList();
        }

        private void RefreshList()
        {
            // The lists are detached and the loading panel shown while the library fills three
            // temporary lists. The Completed handler then copies them into the bound collections
            // through the dispatcher, so those collections change only on the UI thread.
            LocalDictListView.ItemsSource = null;
            SpeechDictListView.ItemsSource = null;
            LoadingPanel.Visibility = Visibility.Visible;
            List<QuaveFenInfo> tempExpOrderList = new List<QuaveFenInfo>();
            List<QuaveFenInfo> tempMouseOrderList = new List<QuaveFenInfo>();
            List<QuaveFenInfo> tempSpeechOrderList = new List<QuaveFenInfo>();
            var action = App.ShareQuavefenLibs().GetExpOrderList(tempExpOrderList, tempMouseOrderList, tempSpeechOrderList);
            action.Completed += async (info, status) =>
            {
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    // Clearing and refilling keeps the same collection instances, so any holder of
                    // a reference, such as the parameter passed to the download page, sees the new
                    // contents.
                    _expOrder.Clear();
                    _mouseOrder.Clear();
                    _speechOrder.Clear();
                    foreach (var quaveFenInfo in tempExpOrderList)
                        _expOrder.Add(quaveFenInfo);
                    foreach (var mouseInfo in tempMouseOrderList)
                        _mouseOrder.Add(mouseInfo);
                    foreach (var speechInfo in tempSpeechOrderList)
                        _speechOrder.Add(speechInfo);
                    LoadingPanel.Visibility = Visibility.Collapsed;
                    LocalDictListView.ItemsSource = _expOrder;
                    SpeechDictListView.ItemsSource = _speechOrder;
                });
            };
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Saving here persists any drag reordering, because the list views reorder the bound
            // collections in place.
            base.OnNavigatedFrom(e);
            //保存位置顺序
            App.ShareQuavefenLibs().SaveExpOrderList(_expOrder, _mouseOrder, _speechOrder);
            var displayInformation = DisplayInformation.GetForCurrentView();
            displayInformation.OrientationChanged -= OnOrientationChanged;
        }

        #region 页面转跳按钮

        private void OnOrientationChanged(DisplayInformation sender, object args)
        {
            TransitionStoryboardState();
        }

        /// <summary>
        /// 按屏幕方向切换横竖状态
        /// </summary>
        private void TransitionStoryboardState()
        {
            string newState = null;
            switch (DisplayInformation.GetForCurrentView().CurrentOrientation)
            {
                case DisplayOrientations.Portrait:
                case DisplayOrientations.PortraitFlipped:
                    newState = "Portrait";
                    _currentOrientation = 1;
                    break;
                default:
                    newState = "Landscape";
                    _currentOrientation = 2;
                    break;
            }

            // Resetting ItemsSource makes the lists rebuild their containers, so
            // ContainerContentChanging runs again and receives the new _currentOrientation.
            LocalDictListView.ItemsSource = null;
            LocalDictListView.ItemsSource = _expOrder;
            SpeechDictListView.ItemsSource = null;
            SpeechDictListView.ItemsSource = _speechOrder;
            VisualStateManager.GoToState(this, newState, false);
        }

        /// <summary>
        /// 打开词典下载页面
        /// </summary>
        private void AppBarOpenDownload_OnClick(object sender, RoutedEventArgs e)
        {
            // The live collections are passed, not copies, so the download page sees and works on
            // the current ordering.
            var parameter = new Dictionary<string, object>
            {
                { "dictmanage_intent_expOrder", _expOrder },
                { "dictmanage_intent_speechOrder", _speechOrder }
            };
            DictCategoryListPage.IsSearching = false;
            App.StartPageAction(this, typeof(DictCategoryListPage), parameter);
        }

        /// <summary>
        /// 推送词典信息页面
        /// </summary>
        private void LocalDictListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // While reordering, a tap must not open the detail page, so clicks are ignored.
            if (LocalDictListView.ReorderMode == ListViewReorderMode.Enabled) return;
            QuaveFenInfo info = e.ClickedItem as QuaveFenInfo;
            if (info == null) return;
            var parameter = new Dictionary<string, object>
            {
                { "dictmanage_intent_dictinfo", info }
            };
            PrivateRes.PhoneAppUtils.StartPushDictInfoDetailPageAction(this, parameter);
        }

        private void AppBar_Home_onClick(object sender, RoutedEventArgs e)
        {
            _navigationHelper.GoBack();
        }
        #endregion

        #region AppBar按钮事件
        /// <summary>
        /// 结束排序
        /// </summary>
        private void AppBar_Save_onClick(object sender, RoutedEventArgs e)
        {
            // Ending reorder mode does not save anything; the order is written when the page is
            // left or an import starts.
            LocalDictListView.ReorderMode = ListViewReorderMode.Disabled;
            SpeechDictListView.ReorderMode = ListViewReorderMode.Disabled;
            RefreshAppBar();
        }

        /// <summary>
        /// 启用排序
        /// </summary>
        private void AppBar_Sort_onClick(object sender, RoutedEventArgs e)
        {
            LocalDictListView.ReorderMode = ListViewReorderMode.Enabled;
            SpeechDictListView.ReorderMode = ListViewReorderMode.Enabled;
            RefreshAppBar();
        }

        private void RefreshAppBar()
        {
            // The local list's mode decides for both lists, because the sort and save buttons
            // always switch the two together.
            if (LocalDictListView.ReorderMode == ListViewReorderMode.Enabled)
            {
                ConfirmAppBarButton.Visibility = Visibility.Visible;
                SortAppBarButton.Visibility = Visibility.Collapsed;
                DownloadAppBarButton.Visibility = Visibility.Collapsed;
                ImportDictAppBarButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                ConfirmAppBarButton.Visibility = Visibility.Collapsed;
                SortAppBarButton.Visibility = Visibility.Visible;
                DownloadAppBarButton.Visibility = Visibility.Visible;
                ImportDictAppBarButton.Visibility = Visibility.Visible;
            }
        }
        #endregion

        /// <summary>
        /// 定义了在列表的每一项被渲染到UI之前该如何显示
        /// http://msdn.microsoft.com/zh-cn/library/windows/apps/hh704711.aspx
        /// </summary>
        private void LocalDictListView_ContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            // Items render in phases. Phase 0 shows a placeholder and registers for phase 1, phase
            // 1 shows the title and registers for phase 2, and phase 2 shows the category without
            // registering again, which ends the sequence. Recycled containers have their data
            // cleared. The template root is assumed to be an ItemViewer.
            var itemTemplateRoot = args.ItemContainer.ContentTemplateRoot as ItemViewer;
            if (args.InRecycleQueue)
            {   //重置缩略图所承载的数据
                itemTemplateRoot.ClearData();
            }
            else if (args.Phase == 0)
            {   //默认，显示本地参数
                itemTemplateRoot.ShowPlaceholder(args.Item as QuaveFenInfo, _currentOrientation);
                args.RegisterUpdateCallback(ContainerContentChangingDelegate);
            }
            else if (args.Phase == 1)
            {   //标题显示
                itemTemplateRoot.ShowTitle();
                args.RegisterUpdateCallback(ContainerContentChangingDelegate);
            }
            else if (args.Phase == 2)
            {   //显示分类
                itemTemplateRoot.ShowCategory();
            }
            args.Handled = true;
        }

        /// <summary>
        /// Cached so every RegisterUpdateCallback call reuses one delegate instance instead of
        /// creating a new one per item and phase.
        /// </summary>
        private TypedEventHandler<ListViewBase, ContainerContentChangingEventArgs> _delegate;

        private TypedEventHandler<ListViewBase, ContainerContentChangingEventArgs> ContainerContentChangingDelegate
        {
            get { return _delegate ?? (_delegate = LocalDictListView_ContainerContentChanging); }
        }

        /// <summary>
        /// 点击导入词典按钮后，提示并选择词典所在文件夹
        /// </summary>
        private async void AppBarImportDict_OnClick(object sender, RoutedEventArgs e)
        {
            // The hint is shown first. The order is then saved because, in the picker-and-continue
            // model, the app can be suspended or terminated while the picker is open, and the
            // result arrives later in ContinueFolderPicker.
            await MessageBoxHelper.ShowAsync(LocalizedStrings.GetText("DictManage_Hint"),
                LocalizedStrings.GetText("DictManage_Hint_Title"), MessageBoxButton.OK);
            App.ShareQuavefenLibs().SaveExpOrderList(_expOrder, _mouseOrder, _speechOrder);
            var fp = new FolderPicker
            {
                SuggestedStartLocation = PickerLocationId.DocumentsLibrary
            };
            // A folder picker needs at least one file type filter; "*" accepts all types.
            fp.FileTypeFilter.Add("*");
            fp.PickFolderAndContinue();
        }


        /// <summary>
        /// 在这个方法后续的部分中，程序就可以访问文件夹。当您可以访问文件夹时，您还可以访问在它下面的所有文件和文件夹。
        /// </summary>
        /// <param name="args"></param>
        public async void ContinueFolderPicker(FolderPickerContinuationEventArgs args)
        {
            // A null folder means the picker was cancelled, and nothing happens.
            var dir = args.Folder;
            if (dir != null)
            {
                // Adding the folder to FutureAccessList keeps permission to it in later sessions.
                StorageApplicationPermissions.FutureAccessList.Add(dir);
                var add = await App.ShareQuavefenLibs().ScanDictFolder(dir);
                // A false scan result leads to an offer to copy the folder's files into local
                // storage.
                if (!add)
                {
                    var result = await MessageBoxHelper.ShowAsync(
                        string.Format(LocalizedStrings.GetText("DictManage_Info_Copy"), dir.Name),
                        LocalizedStrings.GetText("DictManage_Info_Copy_Title"), MessageBoxButton.YesNo);
                    if (result == MessageBoxResult.Yes)
                    {
                        LocalDictListView.ItemsSource = null;
                        SpeechDictListView.ItemsSource = null;
                        LoadingPanel.Visibility = Visibility.Visible;
                        // Only the top-level files are listed, so subfolders are not copied.
                        IReadOnlyList<StorageFile> filesFolderList = await dir.GetFilesAsync();
                        var targetFolder = ApplicationData.Current.LocalFolder;
                        foreach (var file in filesFolderList)
                        {
                            try
                            {
                                // The extension is lowercased so that ".MDX" matches ".mdx". A
                                // file with no extension gives an empty string and is skipped.
                                string extensionName = Path.GetExtension(file.Name).ToLower();
                                if (!new[] { ".mdd", ".mdx", ".eudb", ".quavefen", ".ldx", ".ld2", ".css", ".bgl" }.Contains(extensionName)) continue;
                                // ReplaceExisting overwrites a local file with the same name. A
                                // failure is logged and the loop moves on to the next file.
                                await CopyAsync(file, targetFolder, file.Name, CreationCollisionOption.ReplaceExisting);
                            }
                            catch (Exception e)
                            {
                                App.WpLog(e);
                            }
                        }
                    }
                }
                // Runs whether or not anything was copied. It reattaches the item sources and
                // hides the loading panel that the copy branch showed.
                RefreshList();
            }
        }

        public async Task<StorageFile> CopyAsync(StorageFile self, StorageFolder desiredFolder, string desiredNewName,
            CreationCollisionOption option)
        {
            // The target is created or replaced and then written through a transaction, so its new
            // content is committed only after every chunk has been written.
            StorageFile file = await desiredFolder.CreateFileAsync(desiredNewName, option);
            using StorageStreamTransaction transaction = await file.OpenTransactedWriteAsync();

            BasicProperties originalProperties = await self.GetBasicPropertiesAsync();
            using IInputStream inputStream = await self.OpenSequentialReadAsync();

            for (ulong size = 0; size < originalProperties.Size;)
            {
                // The chunk is the remaining size capped at MaxBufferSize. For example, a 40 MiB
                // file is read as 16 MiB, 16 MiB and 8 MiB.
                ulong bytesToRead =
                    originalProperties.Size - size >= MaxBufferSize ?
                    MaxBufferSize : originalProperties.Size - size;

                // The buffer is preallocated at the chunk size, and ReadAsync returns a buffer
                // whose Length is the number of bytes actually read.
                IBuffer buf = BytesToBuffer(new byte[bytesToRead]);
                buf = await inputStream.ReadAsync(buf, (uint) bytesToRead, InputStreamOptions.None);

                // Each chunk is written at the current offset, so the output matches the source
                // byte for byte.
                await transaction.Stream.GetOutputStreamAt(size).WriteAsync(buf);

                // The offset advances by the bytes the read filled, which may be fewer than
                // requested.
                size += buf.Length;
            }

            await transaction.CommitAsync();

            return file;
        }

        /// <summary>
        /// 16 MiB, which is 16,777,216 bytes, is the largest chunk read and written at once.
        /// </summary>
        private readonly ulong MaxBufferSize = 1024 * 1024 * 16;

        /// <summary>
        /// Wraps a byte array in an IBuffer whose Length equals the array length, giving ReadAsync
        /// a buffer of the needed capacity.
        /// </summary>
        private IBuffer BytesToBuffer(byte[] bytes)
        {
            using (var writer = new DataWriter())
            {
                writer.WriteBytes(bytes);
                return writer.DetachBuffer();
            }
        }
    }
}
