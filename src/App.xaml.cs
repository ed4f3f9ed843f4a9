namespace Quavefen
{
    using Quavefen.Common;
    using Quavefen.PrivateRes;
    using Quavefen.Support;
    using Quavefen.Support.UI;
    using Quavefen.ViewModels;
    using libdict;
    using Newtonsoft.Json.Linq;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices.WindowsRuntime;
    using Windows.ApplicationModel;
    using Windows.ApplicationModel.Activation;
    using Windows.Data.Xml.Dom;
    using Windows.Foundation;
    using Windows.Graphics.Display;
    using Windows.Globalization;
    using Windows.Storage;
    using Windows.UI;
    using Windows.UI.Core;
    using Windows.UI.Notifications;
    using Windows.UI.ViewManagement;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Markup;
    using Windows.UI.Xaml.Media;
    using Windows.UI.Xaml.Media.Animation;
    using Windows.UI.Xaml.Navigation;

    public sealed class App : Application, IComponentConnector, IXamlMetadataProvider
    {
        public static bool IsInitWordList = false;

        public static bool IsNeedReLoadHistoryList = false;

        public static bool IsNeedReLoadWordList = false;

        public static bool IsUpdateSystemColor = false;

        public static bool IsNeedReLoadNoteList = false;

        public static bool IsSyncing = false;

        public static bool BackFromBottomButton = false;

        public static bool IsLogining = false;

        public static int TaskId = 0;

        private static QuavefenAppSettings _quavefenAppSettings;
        private static EuLibs _euLibs;

        private static MainViewModel _viewModel;

        private TransitionCollection _transitions;

        [GeneratedCode("Microsoft.Windows.UI.Xaml.Build.Tasks", " 4.0.0.0")]
        private bool _contentLoaded;

        public App()
        {
            this.InitializeComponent();
            this.Suspending += new SuspendingEventHandler(this.OnSuspending);
            SetAppThemeAction();
            ContinuationManager = new ContinuationManager();
        }

        private Frame CreateRootFrame()
        {
            var rootFrame = Window.Current.Content as Frame;

            if (rootFrame == null)
            {
                rootFrame = new Frame();
                rootFrame.Language = ApplicationLanguages.Languages[0];
                rootFrame.CacheSize = 1;
                Window.Current.Content = rootFrame;
            }

            return rootFrame;
        }

        public static ContinuationManager ContinuationManager { get; private set; }

        protected async override void OnLaunched(LaunchActivatedEventArgs e)
        {
            Frame rootFrame = CreateRootFrame();

            if (e.PreviousExecutionState == ApplicationExecutionState.Terminated)
            {
                try
                {
                    await SuspensionManager.RestoreAsync();
                }
                catch (SuspensionManagerException)
                {
                }
            }

            if (rootFrame.Content == null)
            {
                if (rootFrame.ContentTransitions != null)
                {
                    _transitions = new TransitionCollection();
                    foreach (var c in rootFrame.ContentTransitions)
                    {
                        _transitions.Add(c);
                    }
                }
                rootFrame.ContentTransitions = null;
                rootFrame.Navigated += this.RootFrame_FirstNavigated;

                if (!rootFrame.Navigate(typeof(MainPage), e.Arguments))
                {
                    throw new Exception("Failed to create initial page");
                }
            }

            Window.Current.VisibilityChanged += Current_VisibilityChanged;
            Window.Current.Activate();

            LaunchInitAppConfigAction();
            TrySyncWordListAction();
        }

        protected async override void OnActivated(IActivatedEventArgs args)
        {
            switch (args.Kind)
            {
                case ActivationKind.Protocol:
                    var s = args as ProtocolActivatedEventArgs;
                    var path = s.Uri.PathAndQuery;
                    if (path.StartsWith("/dict/"))
                    {
                        var data = path.Substring(6);
                        var msg = WebUtility.UrlDecode(data);
                        var dbindex = new EuDBIndex();
                        ShareQuavefenLibs().SearchDic(msg, dbindex);
                        Window.Current.Content = PhoneAppUtils.OnActivatedAction(new Dictionary<string, object>() { { "query_intent_source_type", QuavefenConstants.IntentType.WordDetailAppJump }, { "query_intent_dbindex", dbindex } });
                    }
                    break;
                default:
                    CreateRootFrame();
                    if (args.PreviousExecutionState == ApplicationExecutionState.Terminated)
                    {
                        try
                        {
                            await SuspensionManager.RestoreAsync();
                        }
                        catch (SuspensionManagerException) { }
                    }

                    var continuationEventArgs = args as IContinuationActivatedEventArgs;
                    if (continuationEventArgs != null)
                    {
                        ContinuationManager.Continue(continuationEventArgs);
                    }
                    break;
            }

            // Ensure the current window is active
            Window.Current.Activate();
        }

        private void Current_VisibilityChanged(object sender, VisibilityChangedEventArgs e)
        {
            if (!e.Visible)
            {
                ShareQuavefenLibs().Save();
            }
        }

        private void RootFrame_FirstNavigated(object sender, NavigationEventArgs e)
        {
            var rootFrame = sender as Frame;
            if (rootFrame == null)
            {
                return;
            }

            rootFrame.ContentTransitions = _transitions ?? new TransitionCollection() { new NavigationThemeTransition() };
            rootFrame.Navigated -= this.RootFrame_FirstNavigated;
        }

        private async void OnSuspending(object sender, SuspendingEventArgs e)
        {
            WpLog("OnSuspending");
            var deferral = e.SuspendingOperation.GetDeferral();
            await SuspensionManager.SaveAsync();
            ContinuationManager.MarkAsStale();
            deferral.Complete();
        }


        public static EuLibs ShareQuavefenLibs()
        {
            if (null == _euLibs)
            {
                _euLibs = new EuLibs();
                InitQuavefenLibs();
            }
            return _euLibs;
        }

        private static void InitQuavefenLibs()
        {
            if (_euLibs.Init())
            {
                WpLog("init finish");
            }
        }

        private void LaunchInitAppConfigAction()
        {
            UpdateLastSyncTimeAction();
            UpdateRotationAction();
            UpdateAppColorAction();
            UpdateStatusbarColorAction(ColorHelper.FromArgb(255, 100, 118, 135));
            CleanAllToastInActionCenter();
        }

        public static MainViewModel ViewModel
        {
            get { return _viewModel ?? (_viewModel = new MainViewModel()); }
        }

        public static QuavefenAppSettings AppSettings
        {
            get { return _quavefenAppSettings ?? (_quavefenAppSettings = new QuavefenAppSettings()); }
        }

        public static void TrySyncWordListAction()
        {
            try
            {
                if (!AppSettings.AutoSync)
                {
                    return;
                }

                var lastSyncValue = RetrieveSettings("last_sync_time");
                if (lastSyncValue != null)
                {
                    var lastSyncTime = DateTime.FromFileTime(long.Parse((string)lastSyncValue));
                    var rangeTime = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc).Subtract(lastSyncTime);
                    if (rangeTime.TotalMinutes > 10)
                    {
                        StartSyncWordAction(false, null);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public static void StartSyncWordAction(bool showToast, Action action)
        {
            if (IsSyncing)
            {
                return;
            }
            else
            {
                IsSyncing = true;
            }

            if (showToast)
            {
                ShowTextToast(LocalizedStrings.ToastSyncStart, true);
            }

            var resultCodeTask = ShareQuavefenLibs().StartSync();
            resultCodeTask.Completed += new AsyncOperationCompletedHandler<int>((info, status) =>
            {
                try
                {
                    if (showToast)
                    {
                        ShowTextToast(info.GetResults() == 200
                            ? LocalizedStrings.ToastSyncSuccess
                            : LocalizedStrings.ToastSyncFail,
                            true);
                    }

                    IsSyncing = false;
                    IsNeedReLoadWordList = true;
                    IsNeedReLoadHistoryList = true;
                    if (info.GetResults() == 200)
                    {
                        SaveSettings("last_sync_time", DateTime.Now.ToFileTime());
                    }
                    if (action != null)
                    {
                        action();
                    }
                }
                catch (Exception e)
                {
                    IsSyncing = false;
                    if (action != null)
                    {
                        action();
                    }
                    WpLog(e);
                }
            });
            return;
        }

        public static void UpdateLastSyncTimeAction()
        {
            var lastSyncValue = RetrieveSettings("last_sync_time");
            if (lastSyncValue != null)
            {
                var lastSyncTime = DateTime.FromFileTime(long.Parse((string)lastSyncValue)).ToString("yyyy/M/d HH:mm:ss");
                ViewModel.LastSyncUpdateTime = string.Format(LocalizedStrings.SyncLastUpdateTime, lastSyncTime);
            }
        }

        private void SetAppThemeAction()
        {
            try
            {
                switch (AppSettings.ThemeSwitchIndex)
                {
                    case 0:
                    case 2:
                        this.RequestedTheme = ApplicationTheme.Light;
                        break;

                    default:
                        this.RequestedTheme = ApplicationTheme.Dark;
                        break;
                }
            }
            catch (Exception e)
            {
                WpLog(e);
            }
        }

        public static IEnumerable<SearchItemViewModel> SearchDicAction(string wordinput, bool isSearchModel, ICmdHistoryListViewEditCallback callback)
        {
            List<EuDBIndex> results = new List<EuDBIndex>();
            List<EuDBIndex> sugResults = new List<EuDBIndex>();
            var items = new List<SearchItemViewModel>();
            TaskId++;

            try
            {
                if (isSearchModel)
                {
                    ShareQuavefenLibs().SearchDic(wordinput, results, sugResults);
                    if (sugResults.Count > 0)
                    {
                        items.AddRange(sugResults.Select(item => new SearchItemViewModel()
                        {
                            TaskFlag = TaskId,
                            DbIndex = item,
                            ShowDesc = AppSettings.ShowSimpleExpAtList,
                            ItemType = item.RecordType,
                            IsSugWord = true,
                            Callback = callback
                        }));
                    }
                }
                else
                {
                    ShareQuavefenLibs().GetHistoryList(results);
                }
            }
            catch (Exception)
            {
            }
            items.AddRange(results.Select(item => new SearchItemViewModel()
            {
                TaskFlag = TaskId,
                DbIndex = item,
                ShowDesc = AppSettings.ShowSimpleExpAtList,
                ItemType = item.RecordType,
                IsSugWord = false,
                Callback = callback
            }));
            return items;
        }

        public static bool SaveSettings(string key, object value)
        {
            try
            {
                var localSettings = ApplicationData.Current.LocalSettings;
                localSettings.Values[key] = value;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static object RetrieveSettings(string key)
        {
            try
            {
                var localSettings = ApplicationData.Current.LocalSettings;
                if (localSettings.Values[key] != null)
                    return localSettings.Values[key].ToString();
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }

        public static void RemoveSetting(string key)
        {
            try
            {
                var localSettings = ApplicationData.Current.LocalSettings;
                localSettings.Values[key] = null;
            }
            catch
            {
            }
        }

        public static void WpLog(object msg)
        {
        }

        public static void ShowTextToast(string msg, bool silent = false)
        {
            try
            {
                var toastContent = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastText01);
                var textNodes = toastContent.GetElementsByTagName("text");
                textNodes[0].AppendChild(toastContent.CreateTextNode(msg));
                if (silent)
                {
                    var silentAudio = toastContent.CreateElement("audio");
                    silentAudio.SetAttribute("silent", "true");
                    var toastSelectiveAttribute = toastContent.SelectSingleNode("/toast");
                    toastSelectiveAttribute.AppendChild(silentAudio);
                }
                var toast = new ToastNotification(toastContent);
                toast.Tag = "quavefen.notif";
                ToastNotificationManager.CreateToastNotifier().Show(toast);
            }
            catch (Exception e)
            {
                WpLog(e);
            }
        }

        private static void CleanAllToastInActionCenter()
        {
            ToastNotificationManager.History.Remove("quavefen.notif");
        }

        public static void UpdateRotationAction()
        {
            if (AppSettings.DisableScreenLandscape)
            {
                DisplayInformation.AutoRotationPreferences = DisplayOrientations.Portrait;
            }
            else
            {
                DisplayInformation.AutoRotationPreferences = DisplayOrientations.None;
            }
        }

        public static void UpdateAppColorAction()
        {
            ViewModel.AppColor = new SolidColorBrush(QuavefenUiHelper.ApplicationStyleColor());
        }

        public static void UpdateStatusbarColorAction(Color color)
        {
            StatusBar.GetForCurrentView().ForegroundColor = color;
        }

        public static bool StartPageAction(Page sourcePage, Type tartgetPage, Object intentData)
        {
            sourcePage.Frame.Navigate(tartgetPage, intentData);
            return true;
        }

        public delegate void LoginCallbackEventHandler(bool success);

        public delegate void LoginActionEventHandler(bool isLogin, ProgressBar progressBar, LoginCallbackEventHandler callback);

        public delegate void DownloadCompleteEventHandler(long dbId);

        public delegate void ReviewBookCategorySelectEventHandler(long bookId);

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.Windows.UI.Xaml.Build.Tasks", " 4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }

            this._contentLoaded = true;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.Windows.UI.Xaml.Build.Tasks", " 4.0.0.0")]
        public void Connect(int connectionId, object target)
        {
            this._contentLoaded = true;
        }

        private quavefen_en_XamlTypeInfo.XamlTypeInfoProvider _provider;

        public IXamlType GetXamlType(Type type)
        {
            if (_provider == null)
            {
                _provider = new quavefen_en_XamlTypeInfo.XamlTypeInfoProvider();
            }
            return _provider.GetXamlTypeByType(type);
        }

        public IXamlType GetXamlType(string fullName)
        {
            if (_provider == null)
            {
                _provider = new quavefen_en_XamlTypeInfo.XamlTypeInfoProvider();
            }
            return _provider.GetXamlTypeByName(fullName);
        }

        public XmlnsDefinition[] GetXmlnsDefinitions()
        {
            return new XmlnsDefinition[0];
        }
    }
}
