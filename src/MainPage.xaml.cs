/*
 * Runs the main pivot page: word search with query history, study category lists, text translation
 * with speech, a review entry point, and the login, registration and sync dialog. Typing in
 * WordBox goes through StartQueryWordAction into App.ViewModel and SearchListView, and an empty
 * box switches the list back to history. Each pivot change swaps the bottom-bar buttons and sets
 * up its tab: the Enter handler on tab 0, the category rebuild on tab 1 and the translate-type
 * button on tab 2. Static App flags such as IsNeedReLoadWordList, IsUpdateSystemColor, IsLogining
 * and BackFromBottomButton are shared with other pages and decide when lists reload and when the
 * login dialog may close. Library, HTTP and category work runs on background tasks, and its
 * results return to the UI thread through Dispatcher.RunAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI.Xaml;
using Windows.System;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Media;
using Windows.Foundation;
using Windows.Storage;
using libdict;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Graphics.Display;
using Windows.Storage.Streams;
using Quavefen.Common;
using Quavefen.ViewModels;
using Quavefen.PrivateRes;
using Quavefen.Support;
using Quavefen.QuavefenApi;
using Quavefen.Support.UI;

namespace Quavefen
{
    /// <summary>
    /// Main page for the application.
    /// </summary>
    public sealed partial class MainPage : ICmdHistoryListViewEditCallback, ICmdStduyCategroyMenuCallback, IAddStudyCategoryItemDoneCallback
    {
        /// <summary>
        /// Last text handled by SearchWordTextBox_TextChanged. When a TextChanged event carries the
        /// same text again, no new query is started.
        /// </summary>
        private string _lastWord;
        /// <summary>
        /// Read and set only in MainPagePivotSelectionChange. Because the page is cached, it keeps
        /// its value across navigations.
        /// </summary>
        private bool _isWordBoxKeyDownAttached;
        private readonly NavigationHelper _navigationHelper;

        //编辑弹出窗口时需要编辑的词库项
        private EuDBIndex _editEuDbIndex;

        /// <summary>
        /// Filled by NameBox_OnTextChanged and PwdBox_OnPasswordChanged and reset to empty strings
        /// after a successful login or registration. An empty or null value keeps the dialog's
        /// primary button disabled.
        /// </summary>
        private string _userName;//登陆弹出窗 登陆名
        private string _userPsw;//登陆弹出窗 密码
        /// <summary>
        /// A new dialog is created on each ShowLoginViewAction call. The hyperlink, button, text
        /// and password handlers all use it directly, so they rely on the dialog having been shown
        /// at least once.
        /// </summary>
        private ContentDialog _loginDialog;//登陆弹出窗
        /// <summary>
        /// Passed in by another page through LoginActionDelegateHandler. If it is still null after
        /// a successful login, this page's own SyncProgressBar takes its place. SyncFinishAction
        /// collapses it.
        /// </summary>
        private ProgressBar _syncProgressBar;//登陆弹出框 传入进度条 同步成功后手动关闭 
        /// <summary>
        /// True when another page asked for the registration form. DialogOnClosing then lets the
        /// dialog close at once, without switching it back to the login template.
        /// </summary>
        private bool _isFromReg;
        /// <summary>
        /// Called with true or false once a login or registration request finishes.
        /// ButtonBase_OnClick installs a default callback that starts a sync when none is set, and
        /// hands it to the OpenID page.
        /// </summary>
        private App.LoginCallbackEventHandler _loginCallback;

        /// <summary>
        /// Given to ReviewBookSelectPage before navigating there. Its only action is to log the
        /// chosen book id.
        /// </summary>
        void SelectBookDelegateHandler(long bookid)
        {
            App.WpLog(bookid);
        }

        /// <summary>
        /// The constructor assigns this method to the static login handlers of SettingPage and
        /// StudyListPage. It stores the caller's progress bar and callback first, because the
        /// request callback and SyncFinishAction read them. When isLogin is false, the register
        /// form is shown and _isFromReg is set.
        /// </summary>
        void LoginActionDelegateHandler(bool isLogin, ProgressBar progressBar, App.LoginCallbackEventHandler callback)
        {
            _loginCallback = callback;
            _syncProgressBar = progressBar;
            _isFromReg = !isLogin;
            ShowLoginViewAction(isLogin);
        }

        /// <summary>
        /// Copy of WordBox's starting foreground color, restored whenever the box becomes empty.
        /// </summary>
        readonly SolidColorBrush _inputColor;

        /// <summary>
        /// InitializeComponent has to run first, because WordBox.Foreground is read a few lines
        /// later. With NavigationCacheMode.Enabled the same instance is reused on back navigation,
        /// so _lastWord, the KeyDown flag and the dialog fields keep their values.
        /// </summary>
        public MainPage()
        {
            this.InitializeComponent();
            this.NavigationCacheMode = NavigationCacheMode.Enabled;
            this._navigationHelper = new NavigationHelper(this);
            this.DataContext = App.ViewModel;
            // Both static handlers point at this instance. Whichever MainPage was constructed last
            // receives login requests from those pages.
            Pages.SettingPage.LoginEventHandler = Pages.StudyListPage.LoginEventHandler = LoginActionDelegateHandler;
            // A new brush is built from the color value, so later changes to WordBox.Foreground
            // cannot alter the saved color.
            _inputColor = new SolidColorBrush(((SolidColorBrush)WordBox.Foreground).Color);
            this.Loaded += MainPageLoaded;
        }

        void MainPageLoaded(object sender, RoutedEventArgs e)
        {
            SetSystemKeyBoardStateAction();
        }

        /// <summary>
        /// 获得与此<see cref="T:Windows.UI.Xaml.Controls.Page"/>关联的 
        /// <see cref="T:Quavefen.Common.NavigationHelper"/> 主要用于导航和进程
        /// 生存期管理
        /// </summary>
        public NavigationHelper NavigationHelper
        {
            get { return this._navigationHelper; }
        }

        /// <summary>
        /// 导航到此页面时发生
        /// </summary>
        /// <param name="e">用于描述如何访问此页的事件数据</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            //设置输入框键盘
            WordBox.IsTextPredictionEnabled = App.AppSettings.AutoChooseEnglishKeyBoard;

            // The box is focused and its text selected on the search tab, or whenever it holds
            // text. A new word then replaces the old one instead of being appended.
            if (MainPivot.SelectedIndex == 0 || !string.IsNullOrEmpty(WordBox.Text))
            {
                WordBox.Focus(FocusState.Programmatic);
                WordBox.SelectAll();
            }
            // On the category tab, a reload flagged by another page rebuilds the list. Otherwise,
            // after a color change, the same list is bound again. IsUpdateSystemColor is cleared
            // in both cases.
            if (MainPivot.SelectedIndex == 1)
            {
                if (App.IsNeedReLoadWordList)
                {
                    App.IsNeedReLoadWordList = false;
                    RefreshStudyCategoryListAction();
                }
                else if (App.IsUpdateSystemColor)
                {
                    // ItemsSource is set to null first so that assigning the same list makes the
                    // ListView recreate its items with the new colors.
                    StudyMainListView.ItemsSource = null;
                    StudyMainListView.ItemsSource = App.ViewModel.StudyCategroyList;
                }
                App.IsUpdateSystemColor = false;
            }
            // The handler is attached on every arrival and detached in OnNavigatedFrom. The state
            // is applied right away, so a rotation that happened while the page was away still
            // takes effect.
            DisplayInformation.GetForCurrentView().OrientationChanged += OnOrientationChanged;
            TransitionStoryboardState();
        }


        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // For a forward navigation with no Uri, the method returns early and the orientation
            // handler stays attached.
            if (e.NavigationMode == NavigationMode.Forward && e.Uri == null)
            {
                return;
            }

            DisplayInformation.GetForCurrentView().OrientationChanged -= OnOrientationChanged;
        }

        private void OnOrientationChanged(DisplayInformation sender, object args)
        {
            TransitionStoryboardState();
        }

        /// <summary>
        /// Portrait and PortraitFlipped map to the "Portrait" state, and every other orientation
        /// maps to "Landscape". Passing false switches states without transition animations.
        /// </summary>
        private void TransitionStoryboardState()
        {
            VisualStateManager.GoToState(
            this,
            DisplayInformation.GetForCurrentView().CurrentOrientation == DisplayOrientations.Portrait ||
            DisplayInformation.GetForCurrentView().CurrentOrientation == DisplayOrientations.PortraitFlipped ? "Portrait" : "Landscape",
            false);
        }

        /// <summary>
        /// Called only from the Loaded event. The keyboard opens only when the AutoPopKeyBoard
        /// setting is on and the search tab is selected.
        /// </summary>
        void SetSystemKeyBoardStateAction()
        {
            if (App.AppSettings.AutoPopKeyBoard && MainPivot.SelectedIndex == 0)
            {
                WordBox.SelectAll();
                WordBox.Focus(FocusState.Keyboard);
            }
        }

        /// <summary>
        /// Example: typing "ab" stores "ab" and starts a query. A second event that still carries
        /// "ab" returns before querying. Clearing the box restores the input color, and the query
        /// for the empty text then shows the history list.
        /// </summary>
        private void SearchWordTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = WordBox.Text;
            if (text.Length == 0)
            {
                this.WordBox.Foreground = _inputColor;
            }
            if (_lastWord == text)
            {
                return;
            }
            _lastWord = text;

            StartQueryWordAction();
        }

        private void SearchWordTextBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            WordBox.SelectAll();
        }


        /// <summary>
        /// Text made only of whitespace counts as empty and shows history. Otherwise
        /// SearchDicAction(word, true, this) supplies the results, and the list is bound to the
        /// view model's SearchResults.
        /// </summary>
        void StartQueryWordAction()
        {
            var word = WordBox.Text;
            if (word.Trim().Length == 0)
            {
                ShowHistoryViewAction();
                return;
            }
            App.ViewModel.LoadWordData(App.SearchDicAction(word, true, this));
            SearchListView.ItemsSource = App.ViewModel.SearchResults;
        }

        /// <summary>
        /// History is loaded only when the trimmed text is empty and the list is not already bound
        /// to HistoryWordList. Switching back from search results reloads it, but staying on
        /// history does not.
        /// </summary>
        void ShowHistoryViewAction()
        {

            if (WordBox.Text.Trim().Length > 0)
            {
                return;
            }
            if (Equals(SearchListView.ItemsSource, App.ViewModel.HistoryWordList))
            {
                return;
            }
            App.ViewModel.LoadHistoryList(App.SearchDicAction(null, false, this));
            SearchListView.ItemsSource = App.ViewModel.HistoryWordList;

        }

        #region AppBarEvents

        /// <summary>
        /// Clearing the text raises TextChanged, and that path shows the history list.
        /// </summary>
        async private void AppBar_ShowQueryHistory_Click(object sender, RoutedEventArgs e)
        {
            WordBox.Text = "";
        }

        /// <summary>
        /// Both reload flags are set because opening a detail page can change the query history and
        /// the study lists. The Enter handler and the category tab check these flags later.
        /// </summary>
        private void SearchListView__ItemClick(object sender, ItemClickEventArgs e)
        {
            var word = (SearchItemViewModel)e.ClickedItem;
            if (word == null)
            {
                return;
            }
            PushWordDeatailAction(word);
            App.IsNeedReLoadHistoryList = App.IsNeedReLoadWordList = true;
        }

        /// <summary>
        /// The context menu opens only while the history list is shown, not for search results.
        /// </summary>
        private void HistoryListView_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            if (!Equals(SearchListView.ItemsSource, App.ViewModel.HistoryWordList))
            {
                return;
            }
            QuavefenUiHelper.ShowMenuAction(sender, e);
        }

        /// <summary>
        /// Called through ICmdHistoryListViewEditCallback. The list is cast to an
        /// ObservableCollection, so removing the item updates the screen at once. Any exception,
        /// including a failed cast, is logged and the list is left as it was.
        /// </summary>
        async public void OnDeleteHistoryItemAction(SearchItemViewModel item)
        {
            try
            {
                var tempList = (System.Collections.ObjectModel.ObservableCollection<SearchItemViewModel>)SearchListView.ItemsSource;
                if (tempList == null)
                {
                    return;
                }
                // The library deletes history by the row's entry, since the list on screen may be
                // older than its order.
                var index = tempList.IndexOf(item);
                if (index < 0)
                {
                    return;
                }
                // The library entry is deleted before the row is removed. If the library call
                // throws, the row stays on screen.
                App.ShareQuavefenLibs().DeleteHistory(item.DbIndex);
                tempList.Remove(item);
                // The view model's history is rebuilt from a copy of the remaining rows, and the
                // list is bound again on the UI thread.
                await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
                {
                    App.ViewModel.LoadHistoryList(tempList.ToList());
                    SearchListView.ItemsSource = tempList;
                });



            }
            catch (Exception e)
            {
                App.WpLog(e);
            }
        }

        /// <summary>
        /// Exposes this page as its own history edit callback.
        /// </summary>
        ICmdHistoryListViewEditCallback EditCallback
        {
            get { return this; }
        }

        #endregion

        #region SearchWordPanel


        /// <summary>
        /// The detail page receives where the word came from, history or search, along with the
        /// entry's DbIndex, read from whichever list is bound at the time of the click.
        /// </summary>
        void PushWordDeatailAction(SearchItemViewModel simpleModel)
        {
            var isHistory = Equals(SearchListView.ItemsSource, App.ViewModel.HistoryWordList);
            var dataDic = new Dictionary<string, object>
            {
                {"query_intent_source_type", isHistory ? QuavefenConstants.IntentType.WordDetailHistory : QuavefenConstants.IntentType.WordDetailSearch},
                {"query_intent_dbindex", simpleModel.DbIndex}
            };
            PhoneAppUtils.StartPushWordExpDetailPageAction(this, dataDic);
        }

        /// <summary>
        /// 隐藏键盘
        /// </summary>
        private void Hide_Keybroad_Action()
        {
            // Disabling and re-enabling the box takes focus away from it, which closes the soft
            // keyboard. Exceptions are ignored.
            try
            {
                WordBox.IsEnabled = false;
                WordBox.IsEnabled = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Any scroll of the list closes the keyboard.
        /// </summary>
        private void OnViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
        {
            Hide_Keybroad_Action();
        }

        /// <summary>
        /// 添加页返回后 刷新词单列表
        /// </summary>
        private void RefreshStudyCategoryListAction()
        {
            // Returns unless the category tab is selected, so calls from SyncFinishAction or
            // callbacks on other tabs do nothing. There are three fixed rows first: history, notes
            // and all study words, each with its library count. User categories follow in library
            // order.
            if (MainPivot.SelectedIndex != 1) return;
            // The lists are built on a thread-pool thread, and only the final assignment is moved
            // to the UI thread.
            var task = new Task(async () =>
            {
                var defualtSelectedId = App.ShareQuavefenLibs().GetDefaultCategoryId();
                var dataList = new List<StudyCategroyModel>();
                //历史
                var historyItem = new EuCategoryItem { Catid = QuavefenConstants.StudyCategoryHistory, Name = LocalizedStrings.GetText("Word_List_History") };
                // The fixed rows always pass false, so only a user category can be marked as the
                // default.
                dataList.Add(new StudyCategroyModel(historyItem,
                    App.ShareQuavefenLibs().GetCustomizeListCount(QuavefenConstants.CusListTypeHistory, 0).ToString(), false, this));


                //笔记
                var noteItem = new EuCategoryItem { Catid = QuavefenConstants.StudyCategoryNote, Name = LocalizedStrings.GetText("Word_List_Note") };
                var noteModel = new StudyCategroyModel(noteItem,
                    App.ShareQuavefenLibs().GetCustomizeListCount(QuavefenConstants.CusListTypeAnnotation, 0).ToString(), false, this);
                dataList.Add(noteModel);

                var studyItem = new EuCategoryItem { Catid = QuavefenConstants.StudyCategoryAll, Name = LocalizedStrings.GetText("Word_List_Study") };
                dataList.Add(new StudyCategroyModel(studyItem,
                        App.ShareQuavefenLibs().GetCustomizeListCount(QuavefenConstants.CusListTypeStudyRate, QuavefenConstants.StudyCategoryAll).ToString(), false, this));
                var dataListOriginal = new List<EuCategoryItem>();
                App.ShareQuavefenLibs().GetCategoryList(dataListOriginal);
                // When there are no user categories, the list holds just the three fixed rows.
                if (dataListOriginal.Count != 0)
                {
                    // Each user category gets its study-rate count. It is marked selected when its
                    // Catid equals the default id read at the start. For example, with a default
                    // id of 7, only the category whose Catid is 7 is marked.
                    dataList.AddRange(
                    dataListOriginal.Select(
                        item =>
                            new StudyCategroyModel(item,
                            App.ShareQuavefenLibs().GetCustomizeListCount(QuavefenConstants.CusListTypeStudyRate, item.Catid).ToString(), item.Catid == defualtSelectedId, this)));
                }
                // ItemsSource belongs to the UI thread, so the view and the view model are both
                // updated through the dispatcher.
                await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                    () =>
                    {
                        StudyMainListView.ItemsSource = dataList;
                        App.ViewModel.StudyCategroyList = dataList;
                    });
            });
            task.Start();
        }

        private void StudyMainListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // The note id opens note mode and the history id opens query-history mode. Every other
            // id, including StudyCategoryAll and user categories, opens study-word mode.
            if (!(e.ClickedItem is StudyCategroyModel item)) return;
            var data = new Dictionary<string, object>
            {
                {
                    "studyCategory_intent_type",
                    item.EuCategory.Catid == QuavefenConstants.StudyCategoryNote
                        ? QuavefenConstants.IntentType.StudyCategoryNote
                        : item.EuCategory.Catid == QuavefenConstants.StudyCategoryHistory
                            ? QuavefenConstants.IntentType.StudyCategoryQueryHistory
                            : QuavefenConstants.IntentType.StudyCategoryStudyWord
                },
                {"studyCategory_id", item.EuCategory.Catid},
                {"studyCategory_title", item.ItemName}
            };
            // NeedReload is set before navigating so StudyListPage reloads for the new category.
            Pages.StudyListPage.NeedReload = true;
            App.StartPageAction(this, typeof(Pages.StudyListPage), data);
        }

        private void StudyMainListView_Holding(object sender, HoldingRoutedEventArgs e)
        {
            // Shows the row's context menu, whose actions come back through the
            // ICmdStduyCategroyMenuCallback methods below.
            QuavefenUiHelper.ShowMenuAction(sender, e);
        }

        /// <summary>
        /// 同步
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeftPanel_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            StartSyncAction();
        }

        /// <summary>
        /// 添加词单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightPanel_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            var data = new Dictionary<string, object> { { "edit_type", QuavefenConstants.IntentType.EditGroupFromAdd } };
            PushEditGroupAction(data);
        }

        void PushEditGroupAction(object data)
        {
            // This page is passed as the completion callback, so AddStudyCategoryItemDone
            // refreshes the categories when the edit page finishes.
            PhoneAppUtils.StartPushStudyCategoryPageAction(this, data, this);
        }

        /// <summary>
        /// Called by the category edit page when it is done.
        /// </summary>
        public void AddStudyCategoryItemDone()
        {
            RefreshStudyCategoryListAction();
        }

        /// <summary>
        /// Opens the same edit page in edit mode, carrying the category to change.
        /// </summary>
        public void EditCategroyAction(StudyCategroyModel model)
        {
            var data = new Dictionary<string, object>
                            {
                                {"edit_type", QuavefenConstants.IntentType.EditGroupFromEdit},
                                {"edit_group_item", model.EuCategory}
                            };
            PushEditGroupAction(data);
        }

        /// <summary>
        /// The new default is saved to the library first and the list is rebuilt afterwards, so the
        /// selected mark moves to the chosen row.
        /// </summary>
        public void SetSelectedCategroyAction(StudyCategroyModel model)
        {
            App.ShareQuavefenLibs().SetDefaultCategoryId(model.EuCategory.Catid);
            RefreshStudyCategoryListAction();
        }

        /// <summary>
        /// Waits 600 ms on a background task, then navigates on the UI thread. The mode is chosen
        /// from the Catid in the same way as in StudyMainListView_OnItemClick.
        /// </summary>
        public void OpenCategroyAction(StudyCategroyModel model)
        {
            var task = new Task(async () =>
            {
                await Task.Delay(600);
                var data = new Dictionary<string, object>
                                                        {
                                                            {
                                                                "studyCategory_intent_type",
                                                                model.EuCategory.Catid == QuavefenConstants.StudyCategoryNote
                                                                    ? QuavefenConstants.IntentType.StudyCategoryNote
                                                                    : model.EuCategory.Catid == QuavefenConstants.StudyCategoryHistory
                                                                        ? QuavefenConstants.IntentType.StudyCategoryQueryHistory
                                                                        : QuavefenConstants.IntentType.StudyCategoryStudyWord
                                                            },
                                                            {"studyCategory_id", model.EuCategory.Catid},
                                                            {"studyCategory_title", model.ItemName}
                                                        };
                Pages.StudyListPage.NeedReload = true;
                await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                    () => { App.StartPageAction(this, typeof(Pages.StudyListPage), data); });
            });
            task.Start();
        }

        /// <summary>
        /// The row is removed from the view model at once. The list is set to null and bound again
        /// so the ListView shows the change. The library removal runs on a separate task that is
        /// not awaited, so its exceptions are not caught by this try block.
        /// </summary>
        public void DeleteCategroyAction(StudyCategroyModel model)
        {
            try
            {
                App.ViewModel.StudyCategroyList.Remove(model);
                StudyMainListView.ItemsSource = null;
                StudyMainListView.ItemsSource = App.ViewModel.StudyCategroyList;
                var task = new Task(() => App.ShareQuavefenLibs().RemoveStudyCategoryItem(model.EuCategory.Catid));
                task.Start();
            }
            catch (Exception e)
            {
                App.WpLog(e);
            }
        }


        #endregion

        #region TranslateWordPanel

        private void TranslateBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            TranslateBox.SelectAll();
        }

        private void TranslateTypeButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The picker shows three localized choices. The chosen index is stored in the button's
            // Tag, and StartTranslateAction reads it from there.
            var source = new List<string>
            {
                QuavefenResourcesHelper.GetText("Translate_type_one"),
                QuavefenResourcesHelper.GetText("Translate_type_two"),
                QuavefenResourcesHelper.GetText("Translate_type_three")
            };
            ShowListPickerAction(WordBookType, source, TranslateTypeButton);
        }

        /// <summary>
        /// Returns without a request when the input is empty.
        /// </summary>
        async void StartTranslateAction()
        {
            try
            {
                var sendStr = TranslateBox.Text;
                if (string.IsNullOrEmpty(sendStr))
                {
                    return;
                }
                string langStr;
                // Tag 0 selects "zh-CN", 1 selects "zh-Tw", and 2 uses
                // QuavefenUiHelper.LangIdStringFormat(). Any other value falls back to "zh-CN". If
                // Tag is null, the cast throws and the error is logged.
                switch ((int)TranslateTypeButton.Tag)
                {
                    case 0:
                        langStr = "zh-CN";
                        break;
                    case 1:
                        langStr = "zh-Tw";
                        break;
                    case 2:
                        langStr = QuavefenUiHelper.LangIdStringFormat();
                        break;
                    default: langStr = "zh-CN";
                        break;
                }
                // The source language is passed as "auto", and the result text goes straight into
                // TranslateResultBox.
                var translation = await App.ShareQuavefenLibs().GetTranslation(sendStr, "auto", langStr, "123");
                App.WpLog(translation.Result);
                TranslateResultBox.Text = translation.Result;
            }
            catch (Exception e)
            {
                App.WpLog(e);
            }
        }

        async private void Translate_Button_SpeakAction_OnClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // TranslateButton speaks the input text, and any other sender speaks the translation.
            var text = Equals(button, TranslateButton) ? TranslateBox.Text : TranslateResultBox.Text;
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            try
            {
                // PlayVoiceFile later opens the same file name that is passed here, and only when
                // SpeakLine reports success. All exceptions are ignored.
                var isSuccess = await App.ShareQuavefenLibs().SpeakLine(text, -1, "voice.mp3");
                if (isSuccess)
                {
                    PlayVoiceFile("voice.mp3");
                }
            }
            catch (Exception)
            {

            }
        }



        /// <summary>
        /// Opens the file in the app's temporary folder and plays it through a new MediaElement
        /// created on the UI thread. A missing file or a playback error is ignored.
        /// </summary>
        async private void PlayVoiceFile(string fileName)
        {
            try
            {
                var storageFile = await ApplicationData.Current.TemporaryFolder.GetFileAsync(fileName);
                var mediaStream = await storageFile.OpenAsync(FileAccessMode.Read);

                await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
                {
                    var media = new MediaElement();
                    media.SetSource(mediaStream, storageFile.ContentType);
                    media.Play();

                });
            }
            catch (Exception)
            {

            }

        }

        #endregion

        async void ShowListPickerAction(DataTemplate itemTemplate, object pickerSource,
            FrameworkElement targetElement)
        {
            var button = targetElement as Button;
            // A Tag of -1 is treated as index 0, so the picker always starts with a valid item
            // highlighted.
            var lastIndex = (button != null && (int)button.Tag == -1) ? 0 : (int)button.Tag;
            var lpf = new ListPickerFlyout
            {
                ItemTemplate = itemTemplate,
                ItemsSource = pickerSource
            };
            // The selection is set when the picker opens so the current choice appears
            // highlighted.
            lpf.Opened += (sender, o) => { lpf.SelectedIndex = lastIndex; };
            await lpf.ShowAtAsync(targetElement);
            var selectedIndex = lpf.SelectedIndex;
            // -1 means the picker was dismissed, and picking the same index changes nothing. In
            // both cases the button and the settings stay as they were.
            if (selectedIndex == -1 || lastIndex == selectedIndex) return;
            // pickerSource has to be a List<string> indexed like the picker. For example, choosing
            // index 2 sets the third label, stores Tag 2, saves TranslateType as 2 and translates
            // again.
            button.Content = ((List<string>)pickerSource)[selectedIndex];
            button.Tag = selectedIndex;
            if (Equals(button, TranslateTypeButton))
            {
                App.SaveSettings("TranslateType", selectedIndex);
                StartTranslateAction();
            }
        }

        void WebView_OnNavigationStarting(WebView sender, WebViewNavigationStartingEventArgs args)
        {

        }

        #region ReviewPanel

        void QuickReviewExam_OnClick(object sender, RoutedEventArgs e)
        {
            App.StartPageAction(this, typeof(Pages.Review.ReviewExamPage), null);
        }

        #endregion


        /// <summary>
        /// For indices 0 to 3, one of the four bar buttons is made visible and the other three are
        /// collapsed. Any other index leaves them as they are.
        /// </summary>
        void RefreshPageBottomBarAction(int pivotIndex)
        {
            switch (pivotIndex)
            {
                case 0: AppBarHistory.Visibility = Visibility.Visible;
                    AppBarSync.Visibility = Visibility.Collapsed;
                    AppBarTranslate.Visibility = Visibility.Collapsed;
                    AppBarReviewSelect.Visibility = Visibility.Collapsed;
                    break;
                case 1: AppBarSync.Visibility = Visibility.Visible;
                    AppBarHistory.Visibility = Visibility.Collapsed;
                    AppBarTranslate.Visibility = Visibility.Collapsed;
                    AppBarReviewSelect.Visibility = Visibility.Collapsed;
                    break;
                case 2: AppBarTranslate.Visibility = Visibility.Visible;
                    AppBarSync.Visibility = Visibility.Collapsed;
                    AppBarHistory.Visibility = Visibility.Collapsed;
                    AppBarReviewSelect.Visibility = Visibility.Collapsed;
                    break;
                case 3: AppBarReviewSelect.Visibility = Visibility.Visible;
                    AppBarHistory.Visibility = Visibility.Collapsed;
                    AppBarSync.Visibility = Visibility.Collapsed;
                    AppBarTranslate.Visibility = Visibility.Collapsed;
                    break;

            }
        }

        void AppBar_Sync_Click(object sender, RoutedEventArgs e)
        {
            StartSyncAction();
        }

        void StartSyncAction()
        {
            // A missing "expirein" setting is treated as not logged in, and the login dialog opens
            // instead of a sync.
            if (App.RetrieveSettings("expirein") == null)
            {
                ShowLoginViewAction(true);
                return;
            }
            // While a sync is already running, a toast is shown and no second sync starts.
            if (App.IsSyncing)
            {
                App.ShowTextToast(LocalizedStrings.ToastSyncLoading, true);
                return;
            }
            SyncProgressBar.Visibility = Visibility.Visible;
            App.StartSyncWordAction(true, SyncFinishAction);
        }
        /// <summary>
        /// The sync callback may arrive off the UI thread, so all UI work is sent through the
        /// dispatcher. Both progress bars are collapsed, and the category list is rebuilt if its
        /// tab is showing. Exceptions are ignored.
        /// </summary>
        async void SyncFinishAction()
        {
            await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
                    {
                        try
                        {
                            App.UpdateLastSyncTimeAction();
                            SyncProgressBar.Visibility = Visibility.Collapsed;
                            if (_syncProgressBar != null)
                            {
                                _syncProgressBar.Visibility = Visibility.Collapsed;
                            }
                            RefreshStudyCategoryListAction();
                        }
                        catch (Exception)
                        {
                        }
                    });
        }

        void AppBar_Translate_Click(object sender, RoutedEventArgs e)
        {
            StartTranslateAction();
        }

        void AppBar_Secondary_Setting_Click(object sender, RoutedEventArgs e)
        {
            PhoneAppUtils.StartPushSettingPageAction(this, null);
        }

        void AppBar_Secondary_DictManage_Click(object sender, RoutedEventArgs e)
        {
            PhoneAppUtils.StartPushDictManagePageAction(this, null);
        }

        void AppBar_ReviewBookSelected_Click(object sender, RoutedEventArgs e)
        {
            // The handler is installed before navigating so the selection page can report the
            // chosen book id.
            Pages.Review.ReviewBookSelectPage.SelectBookDelegateHandler = SelectBookDelegateHandler;
            App.StartPageAction(this, typeof(Pages.Review.ReviewBookSelectPage), null);
        }

        #region EventHandler

        void MainPagePivotSelectionChange(object sender, SelectionChangedEventArgs e)
        {
            var pivot = (Pivot)sender;
            var index = pivot.SelectedIndex;
            // The bottom bar is updated first, then the selected tab is set up.
            RefreshPageBottomBarAction(index);
            switch (index)
            {
                case 0:
                    SearchListView.Style = Style;
                    // On Enter, the keyboard is hidden and the first result that is not a
                    // suggestion is opened. A list with only suggestions opens nothing. The handler
                    // is attached on the first visit only.
                    if (_isWordBoxKeyDownAttached) break;
                    _isWordBoxKeyDownAttached = true;
                    WordBox.KeyDown += (s, a) =>
                    {
                        if (a.Key == VirtualKey.Enter)
                        {
                            //按下释放输入框焦点
                            try
                            {
                                // Disabling and re-enabling the box closes the keyboard before the
                                // detail page opens.
                                WordBox.IsEnabled = false;
                                WordBox.IsEnabled = true;
                                if (App.ViewModel.SearchResults == null)
                                {
                                    return;
                                }
                                // A snapshot array is taken so the search is not affected if the
                                // results change during the search.
                                var data = App.ViewModel.SearchResults.ToArray();
                                var first = data.FirstOrDefault(viewModel => !viewModel.IsSugWord);
                                if (first == null)
                                {
                                    return;
                                }
                                PushWordDeatailAction(first);
                            }
                            catch (Exception ex)
                            {
                                App.WpLog(ex);
                            }
                        }
                        // This check runs after every key, not only after Enter. When a reload is
                        // flagged and history is shown, the history list is read again from the
                        // library. The flag itself is not cleared here.
                        if (App.IsNeedReLoadHistoryList && Equals(SearchListView.ItemsSource, App.ViewModel.HistoryWordList))
                        {
                            App.ViewModel.LoadHistoryList(App.SearchDicAction(null, false, this));
                            SearchListView.ItemsSource = App.ViewModel.HistoryWordList;
                        }
                    };
                    break;
                case 1:
                    App.UpdateLastSyncTimeAction();
                    // The category list is rebuilt on the first visit or when another page flagged
                    // notes or words as changed, and the three flags are then reset. SelectedIndex
                    // is already 1 at this point, so RefreshStudyCategoryListAction does not skip
                    // the rebuild.
                    if (!App.IsInitWordList || App.IsNeedReLoadNoteList || App.IsNeedReLoadWordList)
                    {
                        RefreshStudyCategoryListAction();
                        App.IsInitWordList = true;
                        App.IsNeedReLoadNoteList = App.IsNeedReLoadWordList = false;
                    }
                    else if (App.IsUpdateSystemColor)
                    {
                        StudyMainListView.ItemsSource = null;
                        StudyMainListView.ItemsSource = App.ViewModel.StudyCategroyList;
                    }
                    App.IsUpdateSystemColor = false;

                    break;
                case 2:

                    var localSettings = ApplicationData.Current.LocalSettings;
                    // A missing TranslateType setting is written as 0, and a stored -1 is read as
                    // 0. For example, a stored 2 gives the third label and Tag 2.
                    if (localSettings.Values["TranslateType"] == null)
                    {
                        localSettings.Values["TranslateType"] = 0;
                    }
                    var translateType = (int)localSettings.Values["TranslateType"] == -1 ? 0 : (int)localSettings.Values["TranslateType"];
                    // The button is filled only while its Content is null, so a choice made
                    // through the picker is not overwritten on later visits.
                    if (TranslateTypeButton.Content == null)
                    {
                        var source = new List<string>
                        {
                            QuavefenResourcesHelper.GetText("Translate_type_one"),
                            QuavefenResourcesHelper.GetText("Translate_type_two"),
                            QuavefenResourcesHelper.GetText("Translate_type_three")
                        };
                        TranslateTypeButton.Content = source[translateType];
                        TranslateTypeButton.Tag = translateType;
                    }


                    break;
            }

        }
        #endregion


        #region QuavefenLoginAndSync

        void LoginOrRegisterRequest(bool isLogin)
        {
            // Registration requires a valid email, while login accepts any name.
            if (!isLogin && !QuavefenUiHelper.IsValidEmail(_userName))
            {
                App.ShowTextToast(LocalizedStrings.AlertErrorEmail, false);
                return;
            }
            App.BackFromBottomButton = false;
            // IsLogining blocks a second request, and DialogOnClosing also cancels closing while
            // it is set.
            if (App.IsLogining) return;
            App.IsLogining = true;
            App.ViewModel.ShowLoading = true;
            // The callback treats result as a bool. On success the credentials are cleared, the
            // dialog is hidden, a sync starts and the callback gets true. On failure a toast is
            // shown, the dialog stays open with its input, and the callback gets false.
            QuavefenHttpApi.RequestDoneDelegate callbackDelegate = (async delegate (object result)
                    {
                        // Cleared before the dialog is hidden, otherwise DialogOnClosing would
                        // cancel the Hide.
                        App.IsLogining = false;
                        if ((bool)result)
                        {
                            await
                                Dispatcher.RunAsync(
                                    Windows.UI.Core.CoreDispatcherPriority.Normal,
                                    () =>
                                    {
                                        _userName = "";
                                        _userPsw = "";
                                        App.ViewModel.ShowLoading = false;
                                        _loginDialog.Hide();
                                        App.ShowTextToast(isLogin
                                                              ? LocalizedStrings.ToastLoginSuccess
                                                              : LocalizedStrings.ToastRegisterSuccess, false);
                                        if (_syncProgressBar == null)
                                        {
                                            // When no other page supplied a progress bar, this
                                            // page's own bar shows the sync.
                                            _syncProgressBar = SyncProgressBar;
                                        }
                                        _syncProgressBar.Visibility = Visibility.Visible;
                                        //重新登陆不刷新词汇
                                        App.StartSyncWordAction(false, SyncFinishAction);
                                        if (_loginCallback != null)
                                        {
                                            _loginCallback(true);
                                        }
                                    });
                            return;
                        }
                        await
                            Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                                                () =>
                                                {
                                                    App.ViewModel.ShowLoading = false;
                                                    App.ShowTextToast(isLogin
                                                                          ? LocalizedStrings.ToastLoginFail
                                                                          : LocalizedStrings.ToastRegisterFail, false);
                                                    if (_loginCallback != null)
                                                    {
                                                        _loginCallback(false);
                                                    }
                                                });
                    });
            // The HTTP request runs on a thread-pool task with the current name and password.
            var task = new Task(() => QuavefenHttpApi.LoginOrRegAction(isLogin, _userName, _userPsw, callbackDelegate));
            task.Start();
        }

        void ShowLoginViewAction(bool isLogin)
        {

            if (isLogin)
            {
                // The primary button starts disabled. UpdateDialogLoginButonEnableAction enables
                // it once the fields pass validation.
                _loginDialog = new ContentDialog
                        {
                            ContentTemplate = LoginDialogTemplate,
                            PrimaryButtonText = LocalizedStrings.SettingLoginButton,
                            IsPrimaryButtonEnabled = false,
                            FullSizeDesired = true,
                            DataContext = App.ViewModel
                        };
            }
            else
            {
                _loginDialog = new ContentDialog
                        {
                            ContentTemplate = RegisterDialogTemplate,
                            PrimaryButtonText = LocalizedStrings.SettingRegisterButton,
                            IsPrimaryButtonEnabled = false,
                            FullSizeDesired = true,
                            DataContext = App.ViewModel
                        };
            }

            // Handlers are attached to each new dialog. ShowAsync is not awaited, so the method
            // returns while the dialog is open.
            _loginDialog.PrimaryButtonClick += Click;
            _loginDialog.Closing += DialogOnClosing;
            _loginDialog.ShowAsync();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            var currentBtn = sender as Button;
            if (currentBtn == null) return;
            // The Tag of the pressed button ("qq" or "sina") is passed to the OpenID page.
            object tagValue = currentBtn.Tag;

            App.BackFromBottomButton = false;
            // The dialog is hidden before navigating to the OpenID page.
            _loginDialog.Hide();
            if (_loginCallback == null)
            {
                _loginCallback = (delegate
                    {
                        AppBar_Sync_Click(null,null);
                    });
            }
            // The OpenID page receives the same callback, either the caller's or the default one
            // that starts a sync.
            Pages.LoginOpenIDPage.LoginOpenIDFinishEventHandler = _loginCallback;

            App.StartPageAction(this, typeof(Pages.LoginOpenIDPage), new Dictionary<string, object> { { "tag", tagValue } });
        }

        private void DialogOnClosing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            // Closing is cancelled while a request is in flight.
            if (App.IsLogining)
            {
                args.Cancel = true;
                return;
            }

            if (_isFromReg) return;
            // When BackFromBottomButton is false, Cancel is set to that false value, so the dialog
            // closes.
            if (!App.BackFromBottomButton)
            {
                args.Cancel = App.BackFromBottomButton;
                return;
            }
            // When the flag is set and the dialog is showing the register form, closing is
            // cancelled and the dialog returns to the login form. In login mode, the dialog
            // closes.
            if (!Equals(sender.PrimaryButtonText, LocalizedStrings.SettingRegisterButton)) return;
            args.Cancel = true;
            sender.ContentTemplate = LoginDialogTemplate;
            // The primary text is emptied now and set to the login text in a later dispatcher
            // pass. The button is disabled until the fields are valid again.
            sender.ClearValue(ContentDialog.PrimaryButtonTextProperty);
            sender.PrimaryButtonText = string.Empty;
            var task = new Task(async () =>
                {
                    await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                                              () =>
                                              {
                                                  sender.PrimaryButtonText =
                                                      LocalizedStrings.SettingLoginButton;
                                              });
                });
            task.Start();
            sender.IsPrimaryButtonEnabled = false;
        }

        private void Click(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // The mode is decided by the button text: the login text sends a login, and anything
            // else sends a registration.
            LoginOrRegisterRequest(Equals(_loginDialog.PrimaryButtonText, LocalizedStrings.SettingLoginButton));
        }

        private void RegisterHyperlinkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Switching forms also changes the primary text, and that text sets both the request
            // type and the validation rule.
            _loginDialog.ContentTemplate = RegisterDialogTemplate;
            _loginDialog.PrimaryButtonText = LocalizedStrings.SettingRegisterButton;
        }

        private void LoginHyperlinkButton_OnClick(object sender, RoutedEventArgs e)
        {
            _loginDialog.ContentTemplate = LoginDialogTemplate;
            _loginDialog.PrimaryButtonText = LocalizedStrings.SettingLoginButton;
        }

        private void PwdBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // Stores the password and checks again whether the primary button may be enabled.
            var tempBox = sender as PasswordBox;
            if (tempBox != null)
            {
                _userPsw = tempBox.Password;
            }
            UpdateDialogLoginButonEnableAction();
        }

        private void NameBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Stores the name and checks again whether the primary button may be enabled.
            var tempBox = sender as TextBox;
            if (tempBox != null)
            {
                _userName = tempBox.Text;
            }
            UpdateDialogLoginButonEnableAction();
        }

        void UpdateDialogLoginButonEnableAction()
        {

            // Both the name and the password must be non-empty for either mode.
            if (string.IsNullOrEmpty(_userName) || string.IsNullOrEmpty(_userPsw))
            {
                _loginDialog.IsPrimaryButtonEnabled = false;
                return;
            }
            // In register mode the name must be longer than 2 characters and a valid email. For
            // example, "ab" keeps the button disabled whatever the password. Login mode accepts
            // any non-empty name.
            if (Equals(_loginDialog.PrimaryButtonText, LocalizedStrings.SettingRegisterButton))
            {
                if (_userName.Length > 2 && QuavefenUiHelper.IsValidEmail(_userName))
                {
                    _loginDialog.IsPrimaryButtonEnabled = true;
                }
                else
                {
                    _loginDialog.IsPrimaryButtonEnabled = false;
                }
                return;
            }
            _loginDialog.IsPrimaryButtonEnabled = true;
        }


        #endregion
    }
}
