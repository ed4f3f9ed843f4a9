/*
 * Shows one of three grouped word lists (notes, study words or query history) and lets the user
 * open, delete, re-sort, annotate and sync their entries. OnNavigatedTo reads the list type and
 * the stored sort choice, then LoadListViewDataAction asks the shared library for sections and
 * items, wraps them in groups on a background task and binds them on the UI thread. One list of
 * groups is shared by CvsListSource.Source and App.ViewModel.NoteList or WordBookList; click,
 * delete and note-edit paths read or change that list in place and then rebind it. A load happens
 * only when the static NeedReload was set to true before navigating here, and _lastSortType lets a
 * load with an unchanged sort be skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.Resources;
using Windows.Foundation;
using Windows.Storage;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Quavefen.Common;
using Quavefen.Entity;
using Quavefen.PrivateRes;
using Quavefen.Support;
using Quavefen.Support.UI;
using Quavefen.ViewModels;
using libdict;


namespace Quavefen.Pages
{
    public sealed partial class StudyListPage : Page,
        ICmdStudyItemMenuCallback
    {
        #region 分类唤起页面初始化

        /// <summary>
        /// The constructor sets NavigationCacheMode.Required so the page instance is kept in the
        /// frame cache. Its fields and loaded list therefore survive navigating away and back,
        /// which is why OnNavigatedTo can return early when no reload is requested.
        /// </summary>
        public StudyListPage()
        {
            InitializeComponent();
            NavigationCacheMode = NavigationCacheMode.Required;
            _navigationHelper = new NavigationHelper(this, false);
        }

        // 是否登陆事件
        public static App.LoginActionEventHandler LoginEventHandler = null;

        private readonly NavigationHelper _navigationHelper;

        // 当前页面显示的分类
        public static QuavefenConstants.IntentType _currentType = default(QuavefenConstants.IntentType);
        // 当前页面分类
        private long _currentCategoryId = 0;
        // 正在编辑备注的词条
        private EuDBIndex _editEuDbIndex;
        // 是否需要重新加载
        public static bool NeedReload;

        /// <summary>
        /// Populates the page with content passed during navigation.  Any saved state is also
        /// provided when recreating a page from a prior session.
        /// </summary>
        /// <param name="e">Event data that provides navigation parameters and information about how this
        /// page was reached.  The Parameter property provides the group to be displayed.</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // 这个页面回退的时候不用重载
            if (e.Parameter == null || !NeedReload) return;
            // 默认显示没有任何生词数据
            EmptyContenTextBlock.Visibility = Visibility.Collapsed;
            // NeedReload is cleared so later visits, such as a back navigation, keep the current
            // list until some other code sets the flag again.
            NeedReload = false;
            // Resetting to -1 keeps LoadListViewDataAction from returning early when the new sort
            // type equals the one loaded on the previous visit.
            _lastSortType = -1;

            // 上个页面传的分类ID
            Dictionary<String, Object> dictionary = (Dictionary<String, Object>)e.Parameter;
            // The parameter must be a Dictionary<string, object> holding studyCategory_intent_type
            // and studyCategory_title, plus studyCategory_id for non-note lists. A missing key or
            // a wrong type throws here.
            _currentType = (QuavefenConstants.IntentType)dictionary["studyCategory_intent_type"];

            int sortType = 0;


            // Notes use their own item template and settings key and read no category id; study
            // words and history share the word template.
            if (_currentType == QuavefenConstants.IntentType.StudyCategoryNote)
            {
                ListView.ItemTemplate = NoteDataTemplate;
                var localSettings = ApplicationData.Current.LocalSettings;
                // On the first visit no sort is stored, so 0 (by time) is saved as the default
                // before it is read back.
                if (localSettings.Values["note_list_order_type"] == null)
                {
                    localSettings.Values["note_list_order_type"] = 0;// 0按时间排序1按字母
                }

                // A stored -1 is treated as 0; any other stored value is used as the picker index.
                // For notes this is 0 or 1 from the two-item sort picker.
                sortType = (int)localSettings.Values["note_list_order_type"] == -1 ? 0 : (int)localSettings.Values["note_list_order_type"];
            }
            else
            {
                // The id is parsed from its string form, so a numeric value of any boxed type
                // works, while a non-numeric value throws FormatException.
                _currentCategoryId = long.Parse(dictionary["studyCategory_id"].ToString());
                ListView.ItemTemplate = StudyWorDataTemplate;
                var localSettings = ApplicationData.Current.LocalSettings;
                // History and study words keep separate sort settings, so each list remembers its
                // own order.
                var bytype = _currentType == QuavefenConstants.IntentType.StudyCategoryQueryHistory ? "history_list_order_type" : "word_list_order_type";
                if (localSettings.Values[bytype] == null)
                {
                    localSettings.Values[bytype] = 0; // 0按时间排序1按字母
                }
                sortType = (int)localSettings.Values[bytype] == -1 ? 0 : (int)localSettings.Values[bytype];
            }

            // LoadListViewDataAction is async void and returns at its first await, so the title
            // below is set while the data is still loading.
            LoadListViewDataAction(sortType);
            CategoryNameText.Text = dictionary["studyCategory_title"].ToString();
        }

        #endregion

        #region 加载显示数据

        /**
         * 加载词典数据
         */
        private async void LoadListViewDataAction(int sortType)
        {
            // Skips the reload when this sort is already shown. Callers that need a fresh load
            // whatever the sort, as on navigation and after a sync, first set _lastSortType to -1.
            if (sortType == _lastSortType) return;
            _lastSortType = sortType;

            // Before the background load starts, the progress ring is shown and the zoomed-out
            // group list is emptied, so stale group headers are not tapped during the load.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                LoadProgressRing.Visibility = Visibility.Visible;
                var zoomedOutView = SemanticZoom.ZoomedOutView as ListViewBase;
                if (zoomedOutView != null)
                {
                    zoomedOutView.ItemsSource = null;
                }
            });

            // Only the variable for the current list type is assigned. Each is an async lambda
            // stored as an Action, so the Task that runs it counts as done once the lambda reaches
            // its first await, not when the list is bound.
            Action loadNotes = null;
            Action loadStudyWords = null;
            Action loadHistory = null;
            switch (_currentType)
            {
                case QuavefenConstants.IntentType.StudyCategoryNote:
                    loadNotes = async () =>
                    {
                        try
                        {
                            // The notes picker offers two entries (time, letter) while the word
                            // lists offer three (time, star level, letter). Picker index 1 is
                            // mapped to 2 so letter order gets the same sort code as in the word
                            // lists, and every other value becomes 0. Example: 1 becomes 2, 0
                            // stays 0.
                            sortType = sortType == 1 ? 2 : 0;
                            var tempSections = new List<string>();
                            var tempLists = new List<IList<EuCustomizeListItem>>();
                            // The first argument picks the list kind: notes here, study words and
                            // history in the other branches. Notes pass 0 as the category id, so no
                            // category is used.
                            App.ShareQuavefenLibs().GetStudySections(QuavefenConstants.CusListTypeAnnotation, sortType, 0, tempSections, tempLists);
                            // Only the number of item lists is logged, once as a number and once
                            // as a string.
                            App.WpLog(tempLists.Count);
                            var tempList = new List<StudyWordGroup<StudyGroupItemModel>>();
                            App.WpLog(tempLists.Count.ToString());
                            // Each section key becomes one StudyWordGroup and its item list is
                            // wrapped into StudyGroupItemModel objects. MenuCallback is set to
                            // this page, so each item holds a reference back to the page through
                            // the ICmdStudyItemMenuCallback interface.
                            for (var i = 0; i < tempSections.Count; i++)
                            {
                                var section = new StudyWordGroup<StudyGroupItemModel>
                                {
                                    Key = tempSections[i]
                                };
                                var tempData = tempLists[i];
                                var sectionData = tempData.Select(item => new StudyGroupItemModel { Customize = item, MenuCallback = this }).ToList();
                                section.AddRange(sectionData);
                                tempList.Add(section);
                            }
                            // Binding is done on the UI thread. App.ViewModel.NoteList and
                            // CvsListSource.Source get the same list instance, so the later
                            // in-place deletes and edits change both at once.
                            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                            {
                                LoadProgressRing.Visibility = Visibility.Collapsed;
                                App.ViewModel.NoteList = tempList;
                                CvsListSource.Source = tempList;
                                var zoomedOutView = SemanticZoom.ZoomedOutView as ListViewBase;
                                if (zoomedOutView != null)
                                {
                                    // The zoomed-out view of the SemanticZoom is bound to the
                                    // view's CollectionGroups, so it shows one entry per group
                                    // key.
                                    zoomedOutView.ItemsSource = CvsListSource.View.CollectionGroups;
                                }
                                SemanticZoom.Visibility = Visibility.Visible;
                                // When no section came back, the empty-state text replaces the
                                // SemanticZoom that was made visible just above.
                                if (tempList.Count == 0)
                                {
                                    TipsEmptyContentAction();
                                }
                            });
                        }
                        catch (Exception exception)
                        {
                            App.WpLog(exception);
                        }
                    };
                    var tmpTask1 = new Task(loadNotes);
                    tmpTask1.Start();
                    break;
                case QuavefenConstants.IntentType.StudyCategoryStudyWord:
                    loadStudyWords = async () =>
                    {
                        var tempSections = new List<string>();
                        var lists = new List<IList<EuCustomizeListItem>>();
                        // Study words pass the current category id and the unchanged sort type (0,
                        // 1 or 2 from the three-item picker).
                        App.ShareQuavefenLibs().GetStudySections(QuavefenConstants.CusListTypeStudyRate, sortType, _currentCategoryId, tempSections, lists);

                        var tempList = new List<StudyWordGroup<StudyGroupItemModel>>();

                        App.WpLog(lists.Count.ToString());

                        // The library fills the section keys and the item lists in parallel, so
                        // index i in tempSections matches index i in lists.
                        for (var i = 0; i < tempSections.Count; i++)
                        {
                            var section = new StudyWordGroup<StudyGroupItemModel>
                            {
                                Key = tempSections[i]
                            };
                            var tempData = lists[i];
                            var sectionData = tempData.Select(item => new StudyGroupItemModel { Customize = item, MenuCallback = this }).ToList();
                            section.AddRange(sectionData);
                            tempList.Add(section);
                        }
                        // Same UI-thread binding as for notes, but study words store the groups in
                        // App.ViewModel.WordBookList.
                        await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                        {
                            LoadProgressRing.Visibility = Visibility.Collapsed;
                            App.ViewModel.WordBookList = tempList;
                            CvsListSource.Source = tempList;
                            var zoomedOutView = SemanticZoom.ZoomedOutView as ListViewBase;
                            if (zoomedOutView != null)
                            {
                                zoomedOutView.ItemsSource = CvsListSource.View.CollectionGroups;
                            }
                            SemanticZoom.Visibility = Visibility.Visible;
                            if (tempList.Count == 0)
                            {
                                TipsEmptyContentAction();
                            }
                        });
                    };

                    var tmpTask = new Task(loadStudyWords);
                    tmpTask.Start();
                    break;
                case QuavefenConstants.IntentType.StudyCategoryQueryHistory:
                    // History is built exactly like study words, including the category id and the
                    // sort type; only the list kind passed to the library differs.
                    loadHistory = async () =>
                    {
                        var tempSections = new List<string>();
                        var tempLists = new List<IList<EuCustomizeListItem>>();
                        App.ShareQuavefenLibs().GetStudySections(QuavefenConstants.CusListTypeHistory, sortType, _currentCategoryId, tempSections, tempLists);
                        var tempList = new List<StudyWordGroup<StudyGroupItemModel>>();
                        App.WpLog(tempLists.Count.ToString());
                        for (var i = 0; i < tempSections.Count; i++)
                        {
                            var section = new StudyWordGroup<StudyGroupItemModel>
                            {
                                Key = tempSections[i]
                            };
                            var tempData = tempLists[i];
                            var sectionData = tempData.Select(item => new StudyGroupItemModel { Customize = item, MenuCallback = this }).ToList();
                            section.AddRange(sectionData);
                            tempList.Add(section);
                        }
                        await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                        {
                            LoadProgressRing.Visibility = Visibility.Collapsed;
                            // History also writes to WordBookList, so the click, open and delete
                            // paths treat history and study words alike.
                            App.ViewModel.WordBookList = tempList;
                            CvsListSource.Source = tempList;
                            var zoomedOutView = SemanticZoom.ZoomedOutView as ListViewBase;
                            if (zoomedOutView != null)
                            {
                                zoomedOutView.ItemsSource = CvsListSource.View.CollectionGroups;
                            }
                            SemanticZoom.Visibility = Visibility.Visible;
                            if (tempList.Count == 0)
                            {
                                TipsEmptyContentAction();
                            }
                        });
                    };
                    var tmpTask2 = new Task(loadHistory);
                    tmpTask2.Start();
                    break;
            }
        }

        /// <summary>
        /// Hides the list and shows the localized empty tip. OnNavigatedTo collapses the text again
        /// at the start of the next load, and a successful load makes the SemanticZoom visible
        /// again.
        /// </summary>
        private void TipsEmptyContentAction()
        {
            SemanticZoom.Visibility = Visibility.Collapsed;
            EmptyContenTextBlock.Visibility = Visibility.Visible;
            EmptyContenTextBlock.Text = LocalizedStrings.EmptyTips;
        }


        /// <summary>
        /// Finds the group that contains the clicked entry, comparing by DbIdx, and opens the
        /// detail page with that group's key. The note and word branches differ only in the list
        /// they search and the source type they pass.
        /// </summary>
        private void ListView_ItemClick(object sender, ItemClickEventArgs e)
        {
            switch (_currentType)
            {
                case QuavefenConstants.IntentType.StudyCategoryNote:
                    try
                    {
                        var item = (StudyGroupItemModel)e.ClickedItem;
                        if (item == null) break;
                        var noteList = App.ViewModel.NoteList;
                        // The search runs over the list kept in App.ViewModel.NoteList, which is
                        // the same instance as CvsListSource.Source after a load.
                        IList<StudyWordGroup<StudyGroupItemModel>> tmpList = noteList ?? noteList.ToList();
                        bool found = false;
                        string keyName = null;

                        foreach (var group in tmpList)
                        {
                            // Once an entry with the same DbIdx is found, that group's key is
                            // taken and the loop stops. If no group matches, keyName stays null
                            // and null is passed on as the group key.
                            if (group.Cast<StudyGroupItemModel>().Any(studyWord => Equals(studyWord.Customize.DbIdx, item.Customize.DbIdx)))
                            {
                                found = true;
                            }
                            if (!found) continue;
                            keyName = (string)group.Key;
                            break;
                        }
                        // The detail page receives the source type, the entry's DbIdx and the
                        // group key under the query_intent_* keys.
                        var intentParams = new Dictionary<string, object>
						        {
                                    { "query_intent_source_type", QuavefenConstants.IntentType.WordDetailNoteList },
						            { "query_intent_dbindex", item.Customize.DbIdx },
						            { "query_intent_groupkey", keyName}
						        }; //带过去的参数
                        PhoneAppUtils.StartPushWordExpDetailPageAction(this, intentParams);
                    }
                    catch (Exception exception)
                    {
                        // Any failure, such as a clicked item that is not a StudyGroupItemModel,
                        // is only logged, and no navigation happens.
                        App.WpLog(exception.Message);
                    }
                    break;
                case QuavefenConstants.IntentType.StudyCategoryStudyWord:
                // Study words and history share one branch and both open the detail page as
                // WordDetailWordList, searching WordBookList.
                case QuavefenConstants.IntentType.StudyCategoryQueryHistory:
                    try
                    {
                        var item = (StudyGroupItemModel)e.ClickedItem;
                        if (item == null) break;
                        var wordBookList = App.ViewModel.WordBookList;
                        IList<StudyWordGroup<StudyGroupItemModel>> tmpList = wordBookList ?? wordBookList.ToList();
                        bool found = false;
                        string keyName = null;

                        foreach (var group in tmpList)
                        {
                            if (group.Cast<StudyGroupItemModel>().Any(studyWord => Equals(studyWord.Customize.DbIdx, item.Customize.DbIdx)))
                            {
                                found = true;
                            }
                            if (!found) continue;
                            keyName = (string)group.Key;
                            break;
                        }
                        var intentParams = new Dictionary<string, object>
						        {
                                    { "query_intent_source_type", QuavefenConstants.IntentType.WordDetailWordList },
						            { "query_intent_dbindex", item.Customize.DbIdx },
						            { "query_intent_groupkey", keyName}
						        }; //带过去的参数
                        PhoneAppUtils.StartPushWordExpDetailPageAction(this, intentParams);
                    }
                    catch (Exception exception)
                    {
                        App.WpLog(exception.Message);
                    }
                    break;
            }
        }

        /// <summary>
        /// A long press opens the item menu through the shared UI helper.
        /// </summary>
        private void ListView_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            QuavefenUiHelper.ShowMenuAction(sender, e);
        }


        /**
         * 编辑备注
         */
        public void EditCommand(EuCustomizeListItem item)
        {
            // The page itself is passed as the anchor, so the note editor flyout is shown against
            // the whole page.
            ShowEditNotePickerAction(this, item.Note, item.DbIdx);
        }

        /**
         * 删除
         */
        public async void DeleteCommand(StudyGroupItemModel item)
        {
            // The type decides which storage call is used: study words lose their rating, notes
            // are deleted, and every other type, history included, goes through DeleteHistory.
            try
            {
                switch (_currentType)
                {
                    case QuavefenConstants.IntentType.StudyCategoryStudyWord:
                        await DeleteFavorite(item);
                        break;
                    case QuavefenConstants.IntentType.StudyCategoryNote:
                        await DeleteNote(item);
                        break;
                    default:
                        await DeleteHistory(item);
                        break;
                }

            }
            catch (Exception exception)
            {
                App.WpLog(exception.Message);
            }
            // This flag is set after the try block, so it is raised even when the delete threw.
            App.IsNeedReLoadWordList = true;
        }


        // 生词本中删除生词
        private async Task DeleteFavorite(StudyGroupItemModel item)
        {
            // The cast expects the List set by a load. tempList is a shallow copy: the group
            // objects are shared, so removing an item from dateKeyGroup changes the bound data
            // directly.
            var group = (List<StudyWordGroup<StudyGroupItemModel>>)CvsListSource.Source;
            var tempList = group.ToList();
            // Setting the rating to 0 is how a study word is removed from storage here, the same
            // call the batch delete uses.
            App.ShareQuavefenLibs().AddStudyRating(item.Customize.DbIdx, 0);

            // The item is removed from whichever group holds it. A group left empty is removed at
            // the same index from both the copy and the real list, which keeps the two aligned.
            // Example: with groups [A(1 item), B(3 items)] and the item in A, A becomes empty and
            // index 0 is dropped from both lists.
            for (var i = 0; i < tempList.Count; i++)
            {
                var dateKeyGroup = tempList[i];
                var index = dateKeyGroup.IndexOf(item);
                if (index >= 0)
                {
                    dateKeyGroup.RemoveAt(index);
                }
                if (dateKeyGroup.Count == 0)
                {
                    tempList.RemoveAt(i);
                    group.RemoveAt(i);
                }
            }

            // List<T> raises no change events, so the source is set to null and then back to the
            // same list to make the CollectionViewSource rebuild its view. The zoomed-out
            // ItemsSource is reset the same way to pick up removed groups.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                App.ViewModel.WordBookList = group;
                CvsListSource.Source = null;
                CvsListSource.Source = group;
                var zoomedOutView = SemanticZoom.ZoomedOutView as ListViewBase;
                if (zoomedOutView == null) return;
                zoomedOutView.ItemsSource = null;
                zoomedOutView.ItemsSource = CvsListSource.View.CollectionGroups;
            });
        }
        // 删除历史记录
        private async Task DeleteHistory(StudyGroupItemModel item)
        {
            var group = (List<StudyWordGroup<StudyGroupItemModel>>)CvsListSource.Source;
            var tempList = group.ToList();
            App.ShareQuavefenLibs().DeleteHistory(item.Customize.DbIdx);
            // Flags that history lists shown elsewhere in the app need to reload after this
            // delete.
            App.IsNeedReLoadHistoryList = true;

            for (var i = 0; i < tempList.Count; i++)
            {
                var dateKeyGroup = tempList[i];
                var index = dateKeyGroup.IndexOf(item);
                if (index >= 0)
                {
                    dateKeyGroup.RemoveAt(index);
                }
                if (dateKeyGroup.Count == 0)
                {
                    tempList.RemoveAt(i);
                    group.RemoveAt(i);
                }
            }

            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                App.ViewModel.WordBookList = group;
                CvsListSource.Source = null;
                CvsListSource.Source = group;
                var zoomedOutView = SemanticZoom.ZoomedOutView as ListViewBase;
                if (zoomedOutView == null) return;
                zoomedOutView.ItemsSource = null;
                zoomedOutView.ItemsSource = CvsListSource.View.CollectionGroups;
            });
        }

        // 删除备注
        private async Task DeleteNote(StudyGroupItemModel item)
        {
            var group = (List<StudyWordGroup<StudyGroupItemModel>>)CvsListSource.Source;
            var tempList = group.ToList();
            // Removes the note from storage before the local groups are updated, the same order
            // used for study words and history.
            App.ShareQuavefenLibs().DeleteAnnoNote(item.Customize.DbIdx);

            for (var i = 0; i < tempList.Count; i++)
            {
                var dateKeyGroup = tempList[i];
                var index = dateKeyGroup.IndexOf(item);
                if (index >= 0)
                {
                    dateKeyGroup.RemoveAt(index);
                }
                if (dateKeyGroup.Count == 0)
                {
                    tempList.RemoveAt(i);
                    group.RemoveAt(i);
                }
            }

            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // Notes write the updated groups back to NoteList instead of WordBookList, then
                // rebind as in the other deletes.
                App.ViewModel.NoteList = group;
                CvsListSource.Source = null;
                CvsListSource.Source = group;
                var zoomedOutView = SemanticZoom.ZoomedOutView as ListViewBase;
                if (zoomedOutView == null) return;
                zoomedOutView.ItemsSource = null;
                zoomedOutView.ItemsSource = CvsListSource.View.CollectionGroups;
            });
        }

        /// <summary>
        /// Works like ListView_ItemClick but picks the list by type and uses FirstOrDefault. When
        /// no group holds the entry, null is sent as the group key.
        /// </summary>
        public void OpenWordDetailCommand(StudyGroupItemModel item)
        {
            var groups = _currentType == QuavefenConstants.IntentType.StudyCategoryNote ? App.ViewModel.NoteList : App.ViewModel.WordBookList;
            var group = groups.FirstOrDefault(g => g.Cast<StudyGroupItemModel>().Any(studyWord => Equals(studyWord.Customize.DbIdx, item.Customize.DbIdx)));
            var intentParams = new Dictionary<string, object>
						        {
                                    { "query_intent_source_type", _currentType == QuavefenConstants.IntentType.StudyCategoryNote?QuavefenConstants.IntentType.WordDetailNoteList:QuavefenConstants.IntentType.WordDetailWordList },
						            { "query_intent_dbindex", item.Customize.DbIdx },
						            { "query_intent_groupkey", group == null ? null : (string)group.Key}
						        }; //带过去的参数
            PhoneAppUtils.StartPushWordExpDetailPageAction(this, intentParams);
        }


        // 编辑备注
        private async void ShowEditNotePickerAction(object sender, string defaultText, EuDBIndex dbIndex)
        {
            try
            {
                // The entry is kept in a field because EditNotePicker_OnConfirmed reads it later to
                // know which note to save. Only one note edit can be in progress at a time.
                _editEuDbIndex = dbIndex;
                // A null index opens no editor. Otherwise a PickerFlyout is built in code with a
                // title, a text box and confirm/cancel buttons.
                if (_editEuDbIndex != null)
                {
                    //构造flyout
                    var flyout = new PickerFlyout();

                    //构造标题
                    var titleBlock = new TextBlock { Text = LocalizedStrings.PickerEditNoteTitle, FontSize = 20 };

                    // 构造grid，用于主体内容
                    var grid = new Grid();
                    // The title goes into the grid's single defined column; the text box is placed
                    // in column 1 below.
                    var columnDefinitionLeft = new ColumnDefinition { MinWidth = 60 };
                    grid.ColumnDefinitions.Add(columnDefinitionLeft);
                    titleBlock.HorizontalAlignment = HorizontalAlignment.Left;
                    Grid.SetColumn(titleBlock, 0);
                    // The title is added first and the text box second; EditNotePicker_OnConfirmed
                    // relies on this order when it reads Children[1].
                    grid.Children.Add(titleBlock);

                    //构造输入框
                    var inputBox = new TextBox
                    {
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(0, 48, 0, 0),
                        Height = ActualHeight
                    };
                    // The stored note is decoded (true) into the text box when the flyout opens,
                    // and the confirm handler encodes the edited text with false before saving.
                    EventHandler<Object> opened = (o, o1) => inputBox.Text = QuavefenUiHelper.NoteDecodeOrEnCode(defaultText, true);
                    flyout.Opened += opened;
                    Grid.SetColumn(inputBox, 1);
                    grid.Children.Add(inputBox);

                    //将infoGrid设置为flyout的主体内容
                    flyout.Content = grid;

                    //设置确定取消按钮
                    flyout.ConfirmationButtonsVisible = true;

                    //事件处理
                    TypedEventHandler<PickerFlyout, PickerConfirmedEventArgs> confirmedAction = EditNotePicker_OnConfirmed;
                    // The confirm handler is attached only while ShowAtAsync is pending and
                    // removed after it completes. Any exception in building or showing the flyout
                    // is caught and ignored.
                    flyout.Confirmed += confirmedAction;

                    //展现界面
                    await flyout.ShowAtAsync((FrameworkElement)sender);

                    //释放件
                    flyout.Confirmed -= confirmedAction;
                }
            }
            catch (Exception)
            {
            }
        }

        private void EditNotePicker_OnConfirmed(PickerFlyout sender, PickerConfirmedEventArgs args)
        {
            // Reads the edited text back from the grid built in ShowEditNotePickerAction, where
            // the TextBox is the second child.
            var grid = sender.Content as Grid;
            if (grid == null) return;
            var inputBox = grid.Children[1] as TextBox;
            if (inputBox != null)
            {
                var content = QuavefenUiHelper.NoteDecodeOrEnCode(inputBox.Text, false);
                // Saves the encoded note for the entry recorded in _editEuDbIndex when the editor
                // was opened.
                App.ShareQuavefenLibs().AddAnnoNote(_editEuDbIndex, content);
                var group = (List<StudyWordGroup<StudyGroupItemModel>>)CvsListSource.Source;
                var tempList = group.ToList();
                // Every loaded item with that DbIdx gets the new note in place, so the bound
                // models show the change without reloading from storage.
                for (int i = 0; i < tempList.Count; i++)
                {
                    var dateKeyGroup = tempList[i];
                    foreach (var obj in dateKeyGroup)
                    {
                        var item = obj as StudyGroupItemModel;
                        if (item != null && Equals(item.Customize.DbIdx, _editEuDbIndex))
                        {
                            item.Customize.Note = content;
                        }
                    }
                }

                // The changed list is written back to NoteList or WordBookList by type; for other
                // types only the binding is refreshed.
                switch (_currentType)
                {
                    case QuavefenConstants.IntentType.StudyCategoryNote:
                        App.ViewModel.NoteList = group;
                        break;
                    case QuavefenConstants.IntentType.StudyCategoryStudyWord:
                    case QuavefenConstants.IntentType.StudyCategoryQueryHistory:
                        App.ViewModel.WordBookList = group;
                        break;
                }
                // Rebinds through null for the same reason as in the delete paths: the list was
                // changed in place without change events.
                CvsListSource.Source = null;
                CvsListSource.Source = group;
                var zoomedOutView = SemanticZoom.ZoomedOutView as ListViewBase;
                if (zoomedOutView == null) return;
                zoomedOutView.ItemsSource = null;
                zoomedOutView.ItemsSource = CvsListSource.View.CollectionGroups;
            }
        }




        /// <summary>
        /// Toggles between edit mode, with multiple selection and item clicks off, and normal mode,
        /// with single selection and clicks on.
        /// </summary>
        private void ListViewEditAction(ListView listView)
        {
            if (listView.SelectionMode != ListViewSelectionMode.Multiple)
            {
                // 编辑状态
                listView.SelectionMode = ListViewSelectionMode.Multiple;
                listView.IsItemClickEnabled = false;
            }
            else
            {
                listView.SelectionMode = ListViewSelectionMode.Single;
                listView.IsItemClickEnabled = true;
            }
        }




        private void AppBar_EditList_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing while the list has no items source.
            if (ListView.ItemsSource == null) return;
            ListViewEditAction(ListView);
            // IsItemClickEnabled is false only in edit mode, so the remove button appears and the
            // icon switches to Cancel while editing.
            AppBarRemoveWordList.Visibility = ListView.IsItemClickEnabled ? Visibility.Collapsed : Visibility.Visible;
            AppBarEditWordList.Icon = ListView.IsItemClickEnabled
                ? new SymbolIcon(Symbol.Manage)
                : new SymbolIcon(Symbol.Cancel);
        }

        private async void AppBar_RemoveList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 准备要删除的数组
                IList<Object> deleteItemsList = new List<Object>(ListView.SelectedItems);
                // With nothing selected this return leaves the method, so IsNeedReLoadWordList at
                // the end is not set.
                if (deleteItemsList.Count == 0) return;
                var group = (List<StudyWordGroup<StudyGroupItemModel>>)CvsListSource.Source;
                var tempList = group.ToList();

                // 批量删除数据库里面的
                foreach (var o in deleteItemsList)
                {
                    var item = (StudyGroupItemModel)o;
                    // Each selected item is removed from storage with the same call the single
                    // delete uses for its type; history also raises its reload flag.
                    if (_currentType == QuavefenConstants.IntentType.StudyCategoryStudyWord)
                    {
                        App.ShareQuavefenLibs().AddStudyRating(item.Customize.DbIdx, 0);
                    }
                    else if (_currentType == QuavefenConstants.IntentType.StudyCategoryNote)
                    {
                        App.ShareQuavefenLibs().DeleteAnnoNote(item.Customize.DbIdx);
                    }
                    else
                    {
                        App.ShareQuavefenLibs().DeleteHistory(item.Customize.DbIdx);
                        App.IsNeedReLoadHistoryList = true;
                    }
                    // The item is then removed from its group, and an emptied group is dropped
                    // from both lists at the same index, as in DeleteFavorite.
                    for (var i = 0; i < tempList.Count; i++)
                    {
                        var dateKeyGroup = tempList[i];
                        var index = dateKeyGroup.IndexOf(item);
                        if (index >= 0)
                        {
                            dateKeyGroup.RemoveAt(index);
                        }
                        if (dateKeyGroup.Count == 0)
                        {
                            tempList.RemoveAt(i);
                            group.RemoveAt(i);
                        }
                    }
                }

                // After all items are processed, the view model and the bindings are refreshed
                // once on the UI thread.
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    switch (_currentType)
                    {
                        case QuavefenConstants.IntentType.StudyCategoryStudyWord:
                        case QuavefenConstants.IntentType.StudyCategoryQueryHistory:
                            App.ViewModel.WordBookList = group;
                            break;
                        case QuavefenConstants.IntentType.StudyCategoryNote:
                            App.ViewModel.NoteList = group;
                            break;
                    }

                    CvsListSource.Source = null;
                    CvsListSource.Source = group;
                    var zoomedOutView = SemanticZoom.ZoomedOutView as ListViewBase;
                    if (zoomedOutView == null) return;
                    zoomedOutView.ItemsSource = null;
                    zoomedOutView.ItemsSource = CvsListSource.View.CollectionGroups;
                });

            }
            catch (Exception)
            {
            }
            // Set after a successful batch delete and after a failed one.
            App.IsNeedReLoadWordList = true;
        }


        private void AppBar_Sync_Click(object sender, RoutedEventArgs e)
        {
            // A missing expirein setting is treated as not logged in. Login is started through
            // LoginEventHandler with this page's progress bar, and its callback clears
            // App.IsLogining whether login succeeded or not.
            if (App.RetrieveSettings("expirein") == null)
            {
                // No login starts when no handler was registered or a login is already running.
                if (LoginEventHandler == null || App.IsLogining) return;
                App.LoginCallbackEventHandler loginCallback = delegate (bool success)
                 { App.IsLogining = false; };
                LoginEventHandler(true, ProgressBar, loginCallback);
                return;
            }
            // While a sync is running, a second tap only shows a toast.
            if (App.IsSyncing)
            {
                App.ShowTextToast(LocalizedStrings.ToastSyncLoading, true);
                return;
            }

            LoadProgressRing.Visibility = Visibility.Visible;
            // When the sync finishes, the list reloads in time order and the ring is hidden. Both
            // calls touch the UI only through Dispatcher.RunAsync, so the callback need not run on
            // the UI thread.
            App.StartSyncWordAction(true, () =>
            {
                App.UpdateLastSyncTimeAction();
                // After a sync the list reloads in time order, sort 0; the last sort is reset so the
                // load is not skipped.
                _lastSortType = -1;
                LoadListViewDataAction(0);
                SyncFinishAction();
            });
        }

        /// <summary>
        /// Hides the progress ring on the UI thread.
        /// </summary>
        private async void SyncFinishAction()
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                LoadProgressRing.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Holds -1 when the next load must run whatever the sort; otherwise it holds the sort
        /// index last loaded, which is also the entry preselected in the sort picker.
        /// </summary>
        private int _lastSortType = -1;

        /// <summary>
        /// Notes get two sort choices and the word lists three. The chosen index is later used
        /// directly as the stored sort type.
        /// </summary>
        private void AppBar_Sort_Click(object sender, RoutedEventArgs e)
        {

            switch (_currentType)
            {
                case QuavefenConstants.IntentType.StudyCategoryNote:
                    var noteList = new List<string> { QuavefenResourcesHelper.GetText("Sort_Type_Time"), QuavefenResourcesHelper.GetText("Sort_Type_Letter") };
                    ShowListPickerAction(noteList);
                    break;
                case QuavefenConstants.IntentType.StudyCategoryStudyWord:
                case QuavefenConstants.IntentType.StudyCategoryQueryHistory:
                    var list = new List<string> { QuavefenResourcesHelper.GetText("Sort_Type_Time"), QuavefenResourcesHelper.GetText("Sort_Type_Star_Level"), QuavefenResourcesHelper.GetText("Sort_Type_Letter") };
                    ShowListPickerAction(list);
                    break;
            }
        }
        /**
         * 选择按时间，字母等排序
         */
        private async void ShowListPickerAction(object pickerSource)
        {
            try
            {
                // Before any load has recorded a sort, the picker preselects the first entry.
                if (_lastSortType == -1)
                    _lastSortType = 0;

                var lpf = new ListPickerFlyout { ItemTemplate = SortTypeTemplate, ItemsSource = pickerSource };
                // The current sort is preselected once the flyout opens, and SelectedIndex is read
                // after it closes.
                EventHandler<Object> opened = (o, o1) => lpf.SelectedIndex = _lastSortType;
                lpf.Opened += opened;
                await lpf.ShowAtAsync(AppBarSort);
                lpf.Opened -= opened;
                var index = lpf.SelectedIndex;

                // Nothing happens when the same sort is picked. Otherwise the index is saved under
                // the key for the current type (notes use the last fallback), the binding is
                // cleared, and the reload runs on a new task; LoadListViewDataAction then records
                // the index as _lastSortType.
                if (_lastSortType != index)
                {
                    App.SaveSettings(_currentType == QuavefenConstants.IntentType.StudyCategoryStudyWord ? "word_list_order_type" : _currentType == QuavefenConstants.IntentType.StudyCategoryQueryHistory ? "history_list_order_type" : "note_list_order_type", index);
                    CvsListSource.Source = null;
                    var tmpTask = new Task(() => LoadListViewDataAction(index));
                    tmpTask.Start();
                }
            }
            catch (Exception exception)
            {
                App.WpLog(exception);
            }
        }
        #endregion

    }
}
