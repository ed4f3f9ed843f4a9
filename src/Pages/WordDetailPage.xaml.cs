/*
 * Drives a phone page that shows one dictionary entry in a WebView and lets the user move between
 * entries. ReloadPage fetches the explanation and user data for the current EuDBIndex on a worker
 * task, then marshals to the UI dispatcher to load the generated HTML, rebuild the command bar and
 * refresh the favorite icon. The WebView talks back in two ways: cancelled navigations to a fixed
 * URL prefix, handled by BrowserNavigationStarting, and script notifications, handled by
 * BrowserScriptNotify; these cover rating, note, sound, lookup and back commands, while
 * RunJavaScriptAction pushes state the other way. In-page jumps are kept on a stack with their
 * scroll positions, so back returns to the previous entry before leaving the page. The
 * previous/next buttons walk the search, history, word-book or note list that opened the page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.Phone.UI.Input;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Quavefen.Common;
using System.Runtime.CompilerServices;
using Quavefen.Entity;
using Quavefen.PrivateRes;
using Quavefen.Support;
using Quavefen.Support.UI;
using Quavefen.ViewModels;
using libdict;
using Windows.ApplicationModel.Resources;
using Windows.UI.Core;
using Windows.UI.Xaml.Input;
using Newtonsoft.Json;

namespace Quavefen.Pages
{
    /// <summary>
    /// 显示单个词义详情的页。
    /// </summary>
    public sealed partial class WordDetailPage : Page
    {
        /// <summary>
        /// Entry currently shown. ReloadPage always loads this one, so every jump assigns it first
        /// and then calls ReloadPage.
        /// </summary>
        private EuDBIndex _currentEuDbIndex;
        /// <summary>
        /// Entry saved by PushAction while the page reports its scroll position.
        /// BrowserScriptNotify stores the position on it and pushes it onto _jumpHistory.
        /// </summary>
        private EuDBIndex _lastEuDbIndex;
        /// <summary>
        /// How the page was reached. It picks the list used by the previous/next buttons and
        /// decides whether the hardware back button is handled here.
        /// </summary>
        private QuavefenConstants.IntentType _sourceType;
        /// <summary>
        /// Key of the word-book or note group holding the current entry. It is set only for those
        /// two sources and updated when the previous/next buttons cross into another group.
        /// </summary>
        private string _groupKey;
        /// <summary>
        /// Position in the search or history list. It is -1 when FindIndex finds no match and 0
        /// when the source has no such list.
        /// </summary>
        private int _index; //在该word的中的序号
        /// <summary>
        /// Rating and note of the current entry, refilled by GetCustomizeInfo on each reload and
        /// after rating changes.
        /// </summary>
        private EuCustomizeListItem _customizeListItem;
        private readonly NavigationHelper _navigationHelper;
        /// <summary>
        /// Entries left by in-page jumps, newest on top, each carrying its scroll position.
        /// NavigationBackAction pops these before it leaves the page.
        /// </summary>
        private readonly Stack<EuDBIndex> _jumpHistory;
        /// <summary>
        /// Explanation sections of the current entry, in the same order as the secondary command
        /// bar buttons, so a button's position indexes this list.
        /// </summary>
        private List<QuaveFenExplainSection> _sections;
        /// <summary>
        /// Static, so it can be set before the page exists. The constructor reads it to configure
        /// NavigationHelper, and NavigationBackAction resets it to false when it falls back to the
        /// main page.
        /// </summary>
        public static Boolean UseSystemBack;
        /// <summary>
        /// Counter shared by the sound links and SpeechAction. Each use bumps it so every audio
        /// file gets a new name, such as voice3.mp3.
        /// </summary>
        private int fileSeed;
        /// <summary>
        /// Entry looked up from a tapped or selected word and shown in the popup. The popup's
        /// speak, star and text taps act on it.
        /// </summary>
        private EuDBIndex _tapEuDbIndex;
        /// <summary>
        /// User data of the tapped entry, read without the flag used for the main entry and updated
        /// locally by StarButton_OnClick.
        /// </summary>
        private EuCustomizeListItem _tapCustomizeListItem;

        public WordDetailPage()
        {
            // The history stack is created only here. Because the page is cached, it survives
            // later navigations to this instance.
            _jumpHistory = new Stack<EuDBIndex>();
            InitializeComponent();
            // Required caching keeps this instance alive between visits. OnNavigatedTo therefore
            // resets the shown entry on each visit, and event subscriptions are added and removed
            // in pairs.
            NavigationCacheMode = NavigationCacheMode.Required;
            _navigationHelper = new NavigationHelper(this, !UseSystemBack);
            // The popup starts without light dismiss. TapJumpWordAction turns it on only for href
            // lookups, and DismissSimpleExpPopUpAction turns it off again.
            SimpleExpPopup.IsLightDismissEnabled = false;
            #region 添加点击事件
            // Focus on the popup's speak or star button is reported to the page script.
            this.SpeechButton.GotFocus += this.PopButtonOnGotFocus;
            this.StarButton.GotFocus += this.PopButtonOnGotFocus;
            // AddHandler with handledEventsToo set to true makes the tap handlers run even when
            // the tap was already marked handled.
            this.SimpleExpTextBlock.AddHandler(TappedEvent, new TappedEventHandler(this.TextBox_Tapped), true);
            this.SimpleExpWordTextBlock.AddHandler(TappedEvent, new TappedEventHandler(this.TapWordTextBox_Tapped), true);
            #endregion
            InitFrame();
            App.ViewModel.AppColor = new SolidColorBrush(QuavefenUiHelper.ApplicationStyleColor());
            // Results of online dictionary loads arrive through this handler and are written into
            // the WebView.
            App.ShareQuavefenLibs().onlineDictLoadFinishHandler += WordDetailPage_onlineDictLoadFinishHandler;
        }

        private void PopButtonOnGotFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            // Calls the page script setClick with the string true.
            RunJavaScriptAction("setClick", new[] { "true" });
        }

        void WordDetailPage_onlineDictLoadFinishHandler(EuOnlineDicData olnData)
        {
            // Failed loads are ignored. On success the HTML goes into the element named by Divid,
            // and any script text is passed to eval; each step runs only when its text is
            // non-empty.
            if (olnData.Success)
            {
                if (!String.IsNullOrEmpty(olnData.Html))
                {
                    RunJavaScriptAction("SetInnerHTML", new[] { olnData.Divid, olnData.Html });
                }
                if (!String.IsNullOrEmpty(olnData.Javascript))
                {
                    RunJavaScriptAction("eval", new[] { olnData.Javascript });
                }
            }
        }

        private void InitFrame()
        {
            Color clr = QuavefenUiHelper.ApplicationStyleColor();
            // Alpha 120 of 255 keeps the content under the previous/next buttons partly visible.
            clr.A = 120;
            var b = new SolidColorBrush(clr);
            NextWordButton.Background = b;
            PrevWordButton.Background = b;
        }

        /// <summary>
        /// 自行处理返回按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HardwareButtons_BackPressed(object sender, BackPressedEventArgs e)
        {
            // Handled stops the system's default back handling, so back always goes through
            // NavigationBackAction.
            NavigationBackAction();
            e.Handled = true;
        }

        /// <summary>
        /// 后退
        /// </summary>
        private void NavigationBackAction()
        {
            // All failures here are swallowed, so a back press that throws does nothing.
            try
            {
                // In-page history comes first. The top entry, which carries its saved scroll
                // position, becomes current and is reloaded, and the page stays open.
                if (_jumpHistory.Any())
                {
                    // Stack.First returns the top element, the same one Pop removes next.
                    _currentEuDbIndex = _jumpHistory.First();
                    _jumpHistory.Pop();
                    ReloadPage();
                }
                else
                {
                    // With no history left the page is being left, so the back handler added in
                    // OnNavigatedTo is removed here as well.
                    _jumpHistory.Clear();
                    if (_sourceType != QuavefenConstants.IntentType.WordDetailAppJump)
                    {
                        HardwareButtons.BackPressed -= HardwareButtons_BackPressed;
                    }

                    if (_navigationHelper.CanGoBack())
                    {
                        _navigationHelper.GoBack();
                    }
                    else
                    {
                        // With nothing to go back to, a page opened from another app or in
                        // system-back mode registers the main page instead. The flag is cleared
                        // first so that mode no longer applies.
                        if (UseSystemBack || _sourceType == QuavefenConstants.IntentType.WordDetailAppJump)
                        {
                            UseSystemBack = false;
                            PhoneAppUtils.RegisterMainPage(); //从其他程序跳转过来
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public NavigationHelper NavigationHelper
        {
            get { return _navigationHelper; }
        }

        /// <summary>
        /// 載入時填入頁面。
        /// </summary>
        /// <param name="e">事件數據，其中說明如何到達此頁面。
        ///參數: ID 規定要載入的 QUAVEFEN 字典。
        /// 參數: sourceType 來自哪個來源，學習單組，學習列表，單詞本，歷史
        /// 參數: _groupkey 報告存放群組名/</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The parameter is a dictionary. query_intent_dbindex and query_intent_source_type are
            // read for every source, while query_intent_groupkey is read only for word-book and
            // note list sources.
            var param = (Dictionary<String, Object>)e.Parameter;
            if (param != null)
            {
                _currentEuDbIndex = (EuDBIndex)param["query_intent_dbindex"];
                _sourceType = (QuavefenConstants.IntentType)param["query_intent_source_type"];
                // Finds the entry's position in the search or history list by reference, not by
                // value. Other sources have no list and get 0. An entry missing from the list gets
                // -1, so the first previous press wraps to the end and the first next press goes
                // to item 0.
                _index = FindNextWordList()?.ToList().FindIndex(item => ReferenceEquals(item.DbIndex, _currentEuDbIndex)) ?? 0;
                if (Equals(_sourceType, QuavefenConstants.IntentType.WordDetailWordList) || Equals(_sourceType, QuavefenConstants.IntentType.WordDetailNoteList))
                {
                    _groupKey = (String)param["query_intent_groupkey"];
                }
                if (_currentEuDbIndex != null)
                {
                    ReloadPage();
                }
            }
            if (_sourceType != QuavefenConstants.IntentType.WordDetailAppJump)
            {
                // Pages opened from another app leave the back key to the system. Otherwise it is
                // handled here and removed again in OnNavigatedFrom or when NavigationBackAction
                // leaves.
                HardwareButtons.BackPressed += HardwareButtons_BackPressed;
            }
            // Layout depends on orientation, so it is computed now and again on every change until
            // OnNavigatedFrom unsubscribes.
            DisplayInformation.GetForCurrentView().OrientationChanged += OnOrientationChanged;

            TransitionStoryboardState();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            if (_sourceType != QuavefenConstants.IntentType.WordDetailAppJump)
            {
                HardwareButtons.BackPressed -= HardwareButtons_BackPressed;
            }
            DisplayInformation.GetForCurrentView().OrientationChanged -= OnOrientationChanged;
            // Closes the lookup popup so it is not left open when the page is shown again.
            DismissSimpleExpPopUpAction();
        }

        private void OnOrientationChanged(DisplayInformation sender, object args)
        {
            TransitionStoryboardState();
        }

        /// <summary>
        /// Sizes the WebView, panels and floating buttons from the screen bounds and then switches
        /// the visual state. In portrait the WebView is 80 shorter than the screen, and the buttons
        /// sit 120 from the right edge with previous 80 above next. A 400 by 640 screen puts
        /// previous at top 350 and next at top 430, both at left 280.
        /// </summary>
        private void TransitionStoryboardState()
        {
            String state;
            Rect sBounds = QuavefenUiHelper.GetScreenBounds();
            double height = sBounds.Height;
            double width = sBounds.Width;
            switch (DisplayInformation.GetForCurrentView().CurrentOrientation)
            {
                case DisplayOrientations.Portrait:
                case DisplayOrientations.PortraitFlipped:
                    state = "Portrait";
                    this.ExpWebView.Width = width;
                    this.ExpWebView.Height = height - 80;
                    this.SwitchWordPanel.Width = width;
                    this.SimpleExpPanel.Width = width;
                    this.PrevWordButton.SetValue(Canvas.TopProperty, height / 2 + 110 - 80);
                    this.PrevWordButton.SetValue(Canvas.LeftProperty, width - 120);
                    this.NextWordButton.SetValue(Canvas.TopProperty, height / 2 + 110);
                    this.NextWordButton.SetValue(Canvas.LeftProperty, width - 120);
                    break;
                default:
                    state = "Landscape";
                    // Landscape first takes 100 off the width, and every later value uses the
                    // reduced width. A 640-wide screen gives a 540-wide WebView and buttons at
                    // left 420.
                    width -= 100;
                    this.ExpWebView.Width = width;
                    this.ExpWebView.Height = height + 2; //下方补空
                    this.SimpleExpPanel.Width = width;
                    this.SwitchWordPanel.Width = width;
                    this.PrevWordButton.SetValue(Canvas.TopProperty, height / 2 + 110 - 80);
                    this.PrevWordButton.SetValue(Canvas.LeftProperty, width - 120);
                    this.NextWordButton.SetValue(Canvas.TopProperty, height / 2 + 110);
                    this.NextWordButton.SetValue(Canvas.LeftProperty, width - 120);
                    break;
            }

            // Leaves 150 beside the popup's word text; with the landscape example above the max
            // width is 390.
            this.SimpleExpWordTextBlock.MaxWidth = width - 150;
            // Assumes we are in either of the 2 visual states i.e. Landscape or Portrait
            VisualStateManager.GoToState(this, state, false);
        }



        private void ReloadPage()
        {
            // Runs the lookup on a thread-pool task so the dictionary calls do not block the UI.
            // The called methods marshal the steps that touch controls to the dispatcher
            // themselves. Each reload starts a new task, and none waits for an earlier one.
            var task = new Task(() =>
                             {
                                 var htmlExplain = new QuaveFenHtmlExplain();
                                 // Fills htmlExplain with the HTML file location and the section
                                 // list for the current entry.
                                 App.ShareQuavefenLibs().GetDicExplain(_currentEuDbIndex, htmlExplain);
                                 // Starts the WebView load before the user data below is fetched.
                                 ReloadWordContent(htmlExplain);
                                 _customizeListItem = new EuCustomizeListItem();
                                 App.ShareQuavefenLibs().GetCustomizeInfo(_currentEuDbIndex, _customizeListItem, true);
                                 // _sections is set on the worker thread and read later by
                                 // CommandBar_Click through the button positions built from it.
                                 _sections = htmlExplain.DicSections.ToList();

                                 RefreshCommandBarItems(_sections);

                                 // The setting is checked on every reload, so each jump also reads
                                 // the new entry aloud when it is on.
                                 if (App.AppSettings.AutoSpeakWord)
                                 {
                                     SpeechAction(_currentEuDbIndex);
                                 }
                                 RefreshFlagIconStatusAction();
                             });
            task.Start();
        }

        /// <summary>
        /// 改变命令按钮
        /// </summary>
        /// <param name="sourceList"></param>
        private async void RefreshCommandBarItems(List<QuaveFenExplainSection> sourceList)
        {
            // Rebuilds the secondary commands on the UI thread: one button per section in section
            // order, then a note button for entries with a negative RecordType. Errors are
            // swallowed at both stages, which leaves the bar as far as it got.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
               () =>
               {
                   try
                   {
                       //清空次要命令按钮
                       try
                       {
                           var appBar = this.BottomAppBar as CommandBar;
                           // Removes from index 0 until the list is empty. The click handler is
                           // detached first so discarded buttons no longer call back into the
                           // page.
                           while (appBar != null && appBar.SecondaryCommands.Count > 0)
                           {
                               var button = appBar.SecondaryCommands[0] as AppBarButton;
                               if (button != null)
                               {
                                   button.Click -= this.CommandBar_Click;
                                   appBar.SecondaryCommands.Remove(button);
                               }
                           }
                       }
                       catch (Exception)
                       { }
                       //添加命令按钮
                       if (this.BottomAppBar is CommandBar)
                       {
                           var appBar = (CommandBar)this.BottomAppBar;
                           if (sourceList != null)
                           {
                               var sectionLength = sourceList.Count;
                               for (var i = 0; i < sectionLength; i++)
                               {
                                   // Buttons are inserted at their section index, so after the
                                   // clear a button's position equals i. CommandBar_Click uses
                                   // that position, not the Tag.
                                   var appBarButton = new AppBarButton { Tag = i };
                                   appBarButton.Click += this.CommandBar_Click;
                                   appBarButton.Label = sourceList[i].Name;
                                   if (appBar != null)
                                   {
                                       appBar.SecondaryCommands.Insert(i, appBarButton);
                                   }
                               }
                               // The note button takes position sectionLength, one past the last
                               // section, and CommandBar_Click treats that position as the note
                               // editor. With three sections it is the fourth button, at index 3.
                               if (_currentEuDbIndex.RecordType < 0) //非cg型字典时才有笔记选项
                               {
                                   var appBarButton = new AppBarButton { Tag = sectionLength };
                                   appBarButton.Click += this.CommandBar_Click;
                                   appBarButton.Label = LocalizedStrings.GetText("Picker_EditNote_Title"); //添加笔记
                                   if (appBar != null)
                                   {
                                       appBar.SecondaryCommands.Insert(sectionLength, appBarButton);
                                   }
                               }
                           }
                       }
                   }
                   catch (Exception)
                   {
                   }
               });
        }

        /// <summary>
        /// 加载文章
        /// </summary>
        /// <param name="htmlExplain"></param>
        private async void ReloadWordContent(QuaveFenHtmlExplain htmlExplain)
        {
            // Nothing is loaded when no explanation object is given.
            if (htmlExplain != null)
            {
                await ExpWebView.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                       () =>
                       {
                           try
                           {
                               // Builds an ms-local-stream URI for the generated file under
                               // /temp/, with MyTag as the content identifier;
                               // QuavefenStreamUriWinRtResolver supplies the stream. Script
                               // notifications from such pages are the only ones
                               // BrowserScriptNotify accepts.
                               Uri uri = ExpWebView.BuildLocalStreamUri("MyTag", "/temp/" + htmlExplain.HtmlLoc);
                               var resolver = new QuavefenStreamUriWinRtResolver();
                               ExpWebView.NavigateToLocalStreamUri(uri, resolver);
                           }
                           catch (Exception ep)
                           {
                               App.WpLog(ep);
                           }
                       });
            }
        }


        /// <summary>
        /// 页面初始化完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private async void ExpWebView_NavigationCompleted(WebView sender, WebViewNavigationCompletedEventArgs args)
        {
            try
            {
                // Once the new page has loaded, a nonzero saved scroll position on the current
                // entry is restored by script. Entries returned from the jump history carry such a
                // position. Failures are logged, and the theme and font size are applied either
                // way.
                if (_currentEuDbIndex.ScrollPosY != 0)
                {
                    // The position is passed as its decimal string.
                    await ExpWebView.InvokeScriptAsync("restoreLastPostionY", new string[] { _currentEuDbIndex.ScrollPosY + "" });
                    _lastEuDbIndex.ScrollPosY = 0;
                }
            }
            catch (Exception ex)
            {
                App.WpLog(ex);
            }
            InitWebViewDataAction();
        }

        /// <summary>
        /// 响应外部脚本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BrowserScriptNotify(object sender, NotifyEventArgs e)
        {
            // Only notifications from the locally streamed page are handled; any other origin is
            // ignored.
            if (e.CallingUri.Scheme == "ms-local-stream")
            {
                if (e.Value.StartsWith("cmd://lastY/"))
                {
                    string value = e.Value.Substring("cmd://lastY/".Length);
                    int lastY = 0;
                    if (!String.IsNullOrEmpty(value))
                    {
                        lastY = int.Parse(value);
                    }
                    _lastEuDbIndex.ScrollPosY = lastY;
                    if (_jumpHistory != null)
                    {
                        _jumpHistory.Push(_lastEuDbIndex);
                    }
                }
                else if (e.Value == "click")
                {
                    try
                    {
                        string selectText = await ExpWebView.InvokeScriptAsync("findSelectText", null);
                        App.WpLog(selectText);
                    }
                    catch (Exception es)
                    {
                        App.WpLog(es);
                    }
                }
            }
        }

        /// <summary>
        /// 浏览器响应的操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private async void BrowserNavigationStarting(WebView sender, WebViewNavigationStartingEventArgs args)
        {
            // Links starting with the fixed prefix are commands, not navigations. The navigation
            // is cancelled and the rest of the URL picks the action. Other URLs navigate normally.
            String uriStr = args.Uri.ToString();
            if (uriStr.StartsWith("http://www.dictionary.example/winrt/"))
            {
                args.Cancel = true;
                uriStr = uriStr.Substring("http://www.dictionary.example/winrt/".Length);
                if (uriStr.StartsWith("cmd/"))
                {
                    // cmd/nav/popView acts like the back key.
                    if (uriStr.StartsWith("cmd/nav/popView"))
                    {
                        this.NavigationBackAction();
                    }
                    else if (uriStr.StartsWith("cmd/studyflag"))
                    {
                        App.IsNeedReLoadWordList = true;
                        // The digits after cmd/studyflag are the score. A score of 0 opens the
                        // study category picker with the current entry and its user data. Other
                        // scores are capped at 5 and stored, so cmd/studyflag3 stores 3 and
                        // cmd/studyflag9 stores 5.
                        var score = int.Parse(uriStr.Substring("cmd/studyflag".Length));
                        if (score == 0)
                        { //添加到学习列表
                            var pars = new Dictionary<String, Object>
                                    {
                                        { "query_intent_item_info", _customizeListItem },
                                        { "query_intent_dbindex", _currentEuDbIndex }
                                    };
                            App.StartPageAction(this, typeof(StudyCategoryPickerPage), pars);
                        }
                        else
                        {
                            score = Math.Min(score, 5);
                            App.ShareQuavefenLibs().AddStudyRating(_currentEuDbIndex, score);
                            // After storing, the page stars are shown without toggling, the user
                            // data is reread and the favorite icon refreshed.
                            SetWebViewStudyRate(score, false);
                            App.ShareQuavefenLibs().GetCustomizeInfo(_currentEuDbIndex, _customizeListItem, true);
                            RefreshFlagIconStatusAction();
                        }
                        App.IsNeedReLoadWordList = true;
                        // Both branches flag the word list for reload and try a sync.
                        App.TrySyncWordListAction();
                    }
                    else if (uriStr.StartsWith("cmd/doEditNote"))
                    {
                        // The popup is closed before the note editor opens, and the editor starts
                        // from the current note.
                        DismissSimpleExpPopUpAction();
                        ShowEditNotePickerAction(LayoutRoot, _customizeListItem.Note);
                    }
                }
                else if (uriStr.StartsWith("dic/"))
                {
                    // dic/ followed by a word looks that word up as if it had been tapped, with
                    // light dismiss allowed on the popup.
                    var tapWord = uriStr.Substring(4);
                    this.TapJumpWordAction(tapWord, true);
                }
                else if (uriStr.StartsWith("cg/"))
                {
                    // cg/ jumps to the entry found by SearchCg. PushAction runs before the search,
                    // so the current entry is saved even when the search fails and the page stays.
                    PushAction(_currentEuDbIndex);
                    var cgWord = uriStr.Substring(3);
                    var dbIndex = new EuDBIndex();
                    bool flag = App.ShareQuavefenLibs().SearchCg(cgWord, dbIndex);
                    if (flag)
                    {
                        _currentEuDbIndex = dbIndex;
                        ReloadPage();
                    }
                }
                else if (uriStr.StartsWith("sound/"))
                {
                    // Each sound gets a new file name: an http URL is saved as mp3 and anything
                    // else as wav. With fileSeed at 2, a sound/http link becomes voice3.mp3. The
                    // file is played only when ProcessSoundUrl reports success.
                    this.fileSeed++;
                    uriStr = uriStr.Substring(6);
                    var fileName = "voice" + this.fileSeed + ".wav";
                    if (uriStr.StartsWith("http"))
                    {
                        fileName = "voice" + this.fileSeed + ".mp3";
                    }
                    var flag = await App.ShareQuavefenLibs().ProcessSoundUrl(uriStr, fileName);
                    if (flag)
                    {
                        PlayVoiceFile(fileName);
                    }
                }
                else if (uriStr.StartsWith("speak/"))
                {
                    //朗读
                    if (uriStr.Contains("_uk_/"))
                    {
                        // The _uk_/ and _us_/ links pass 4010 and 4005 as libid. Any other speak/
                        // link uses the default of -1.
                        this.SpeechAction(_currentEuDbIndex, 4010);
                    }
                    else if (uriStr.Contains("_us_/"))
                    {
                        this.SpeechAction(_currentEuDbIndex, 4005);
                    }
                    else
                    {
                        this.SpeechAction(_currentEuDbIndex);
                    }
                }
                else if (uriStr.StartsWith("selectWord/"))
                {
                    // A lookup from selectWord/ happens only when the touch search setting is on,
                    // and its popup is not light-dismissable.
                    if (App.AppSettings.TouchSearchAtDetailPage)
                    {
                        var tapWord = uriStr.Substring("selectWord/".Length);
                        this.TapJumpWordAction(tapWord, false);
                    }
                }
                else if (uriStr.StartsWith("dismiss"))
                {
                    // dismiss and click both close the popup.
                    DismissSimpleExpPopUpAction();
                }
                else if (uriStr.StartsWith("click"))
                {
                    DismissSimpleExpPopUpAction();
                }
            }
        }

        /// <summary>
        /// 运行javascript
        /// </summary>
        private async void RunJavaScriptAction(String method, IEnumerable<string> pars)
        {
            try
            {
                // Scripts run on the main view's dispatcher because the WebView must be called
                // from the UI thread, and this method is also reached from the reload task. The
                // handler starts the script call without awaiting it; the catch covers getting the
                // dispatcher and dispatching.
                CoreDispatcher dispatcher = CoreApplication.MainView.CoreWindow.Dispatcher;
                DispatchedHandler handler = () =>
                {
                    ExpWebView.InvokeScriptAsync(method, pars);
                };
                await dispatcher.RunAsync(CoreDispatcherPriority.Normal, handler);
            }
            catch (Exception e)
            {
                App.WpLog(e.Message);
            }
        }

        /// <summary>
        /// 建议下次查词 fromHtmlHref:是否是点击html里内容通过href发起的跳转
        /// </summary>
        /// <param name="tapWord"></param>
        /// <param name="fromHtmlHref"></param>
        private void TapJumpWordAction(string tapWord, bool fromHtmlHref)
        {
            var dbIndex = new EuDBIndex();
            // The result of SearchDic is only logged. The index, filled or not, still becomes the
            // tapped entry.
            var flag = App.ShareQuavefenLibs().SearchDic(tapWord, dbIndex);
            if (!flag)
            {
                App.WpLog("Also mean not found exp,so need show loading view ?");
            }
            this._tapEuDbIndex = dbIndex;
            // Popup mode shows the word, its star state and a compact explanation. Otherwise the
            // page itself jumps to the word, saving the current entry and scroll position first.
            if (App.AppSettings.ShowExpUsePopWindow)
            {
                SimpleExpPopup.IsLightDismissEnabled = fromHtmlHref;
                SimpleExpPopup.IsOpen = true;
                _tapCustomizeListItem = new EuCustomizeListItem();
                App.ShareQuavefenLibs().GetCustomizeInfo(_tapEuDbIndex, _tapCustomizeListItem, false);
                // The star button is bound to a bool that is true when the tapped entry already
                // has a rating.
                this.StarButton.DataContext = _tapCustomizeListItem.Rating > 0;
                SimpleExpWordTextBlock.Text = tapWord;
                // The text loading... stays until the asynchronous compact explanation finishes.
                SimpleExpTextBlock.Text = "loading...";
                var wordExpAsync = App.ShareQuavefenLibs().GetDicCompactExplainAsync(dbIndex);
                wordExpAsync.Completed += async delegate(IAsyncOperation<string> info, AsyncStatus status)
                {
                    // Completed may run off the UI thread, so the text is set through the
                    // dispatcher. A failed, cancelled or empty result shows the localized
                    // load-failure message instead.
                    String sResult = status == AsyncStatus.Completed ? info.GetResults() : null;
                    if (String.IsNullOrEmpty(sResult))
                    {
                        sResult = LocalizedStrings.GetText("Load_word_exp_fail");// "加载释义失败";
                    }
                    await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => SimpleExpTextBlock.Text = sResult);
                };
            }
            else
            {
                PushAction(_currentEuDbIndex);//跳转前先保存当前查询视图，否则跳转后滚动条会滚到页的开头
                _currentEuDbIndex = dbIndex;
                ReloadPage();
            }
        }

        /// <summary>
        /// 保存当前查询视图，否则跳转后滚动条会滚到页的开头
        /// </summary>
        /// <param name="lastIndex"></param>
        private async void PushAction(EuDBIndex lastIndex)
        {
            try
            {
                _lastEuDbIndex = lastIndex;
                await ExpWebView.InvokeScriptAsync("getLastPostionY", null);
            }
            catch (Exception e)
            {
                App.WpLog(e);
            }
        }

        /// <summary>
        /// 刷新收藏图标状态
        /// </summary>
        private async void RefreshFlagIconStatusAction()
        {
            // Marshals RefreshFlagIcon to the UI thread, since callers include the reload task.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, RefreshFlagIcon);
        }

        private void AppBar_AddStudyFlag_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between unrated and rating 1. Removing the rating hides the page stars with
            // -1; adding it shows one star.
            if (_customizeListItem.Rating > 0)
            {
                App.ShareQuavefenLibs().AddStudyRating(_currentEuDbIndex, 0);
                SetWebViewStudyRate(-1, false);
            }
            else
            {
                App.ShareQuavefenLibs().AddStudyRating(_currentEuDbIndex, 1);
                SetWebViewStudyRate(1, false);
            }
            //刷新收藏图标状态
            App.ShareQuavefenLibs().GetCustomizeInfo(_currentEuDbIndex, _customizeListItem, true);
            RefreshFlagIconStatusAction();
            App.IsNeedReLoadWordList = true;
            // The study list page is flagged only when it is not showing the note category.
            // EditNotePicker_OnConfirmed sets the same flag in the opposite case.
            if (StudyListPage._currentType != QuavefenConstants.IntentType.StudyCategoryNote)
            {
                StudyListPage.NeedReload = true;
            }
            App.TrySyncWordListAction();
        }

        private void AppBar_Home_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the history first makes NavigationBackAction skip in-page entries and leave
            // the page at once.
            _jumpHistory.Clear();
            NavigationBackAction();
        }

        private void AppBar_Speak_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Speech errors are swallowed.
                this.SpeechAction(_currentEuDbIndex);
            }
            catch (Exception)
            {
            }
        }

        private void AppBar_AssTools_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the previous/next panel; nothing happens while the page has no bottom app
            // bar.
            if (this.BottomAppBar != null)
            {
                if (this.SwitchWordPanel.Visibility == Visibility.Collapsed)
                {
                    this.SwitchWordPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    this.SwitchWordPanel.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 跳转类型的词典
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandBar_Click(object sender, RoutedEventArgs e)
        {
            var commandBar = this.BottomAppBar as CommandBar;
            if (commandBar == null)
            {
                return;
            }
            // The clicked button's position in the secondary commands picks the action. The
            // position equal to the section count is the note button, and lower positions index
            // _sections.
            var which = commandBar.SecondaryCommands.IndexOf((AppBarButton)sender);
            if (Equals(_sections.Count, which))
            {
                ShowEditNotePickerAction(LayoutRoot, _customizeListItem.Note);
                return;
            }
            var section = _sections[which];

            // A section with Divid #whichcg# switches to another record of the same word: DicId
            // and Word are kept, RecordType becomes the section's Libid, and the page reloads. Any
            // other section scrolls the page to its element.
            if (Equals(section.Divid, "#whichcg#")) //click to cg
            {
                _currentEuDbIndex = new EuDBIndex { DicId = _currentEuDbIndex.DicId, Word = _currentEuDbIndex.Word, RecordType = section.Libid };
                ReloadPage();
            }
            else
            {
                RunJavaScriptAction("JumpScrollViewDicAction", new[] { section.Divid });
            }
            App.WpLog("click: " + which);
        }


        /// <summary>
        /// 播放音频
        /// </summary>
        /// <param name="fileName"></param>
        private async void PlayVoiceFile(String fileName)
        {
            try
            {
                // The file is read from the app's temporary folder, where the sound and speech
                // paths wrote it. The stream is opened off the UI thread and handed to a new
                // MediaElement on it. Errors such as a missing file are ignored.
                StorageFolder storageFolder = ApplicationData.Current.TemporaryFolder;
                StorageFile storageFile = await storageFolder.GetFileAsync(fileName);
                var mediaStream = await storageFile.OpenAsync(FileAccessMode.Read);
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                                          () =>
                                          {
                                              var mediaElement = new MediaElement();
                                              mediaElement.SetSource(mediaStream, storageFile.ContentType);
                                              mediaElement.Play();
                                          });
            }
            catch (Exception)
            {
            }
        }

        private void RefreshFlagIcon()
        {
            // The icon shows the action a click would take: UnFavorite when the entry is rated,
            // Favorite otherwise.
            AppBar_AddStudyFlag.Icon = _customizeListItem.Rating > 0
                                ? new SymbolIcon(Symbol.UnFavorite)
                                : new SymbolIcon(Symbol.Favorite);
        }

        private void PrevWordButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Pages opened from another app have no list to step through.
            if (_sourceType == QuavefenConstants.IntentType.WordDetailAppJump)
            {
                return;
            }
            // Word-book and note sources step across groups. The helper updates _currentEuDbIndex
            // and _groupKey before the reload.
            if (Equals(_sourceType, QuavefenConstants.IntentType.WordDetailWordList) || Equals(_sourceType, QuavefenConstants.IntentType.WordDetailNoteList))
            {
                this.FindPrevWordBookItem(_sourceType);
                ReloadPage();
                return;
            }
            var wordList = this.FindNextWordList();
            if (wordList == null)
            {
                return;
            }

            // 1, 点击向前按钮 
            var id = _index - 1;
            // Stepping back from index 0 gives -1, which falls through to the wrap below; with 5
            // items the previous of item 0 is item 4.
            if (id >= 0 && id < wordList.Count)
            {
                var item = wordList.ElementAt(id);
                _currentEuDbIndex = item.DbIndex;
                ReloadPage();
                // ReloadPage reads only _currentEuDbIndex, so _index can be updated after it.
                _index = id;
                return;
            }
            // 3, 到达最前面
            id = wordList.Count - 1;
            _currentEuDbIndex = wordList.ToArray()[id].DbIndex;
            ReloadPage();
            _index = id;
            return;
        }

        private void NextWordButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_sourceType == QuavefenConstants.IntentType.WordDetailAppJump)
            {
                return;
            }
            if (Equals(_sourceType, QuavefenConstants.IntentType.WordDetailWordList) || Equals(_sourceType, QuavefenConstants.IntentType.WordDetailNoteList))
            {
                this.FindNextWordBookItem(_sourceType);
                ReloadPage();
                return;
            }
            var wordList = this.FindNextWordList();
            if (wordList == null)
            {
                return;
            }
            // 2, 点击向后按钮
            var id = _index + 1;
            // From the last item, for example index 4 of 5, id 5 is out of range and the next item
            // wraps to index 0.
            if (id < wordList.Count)
            {
                var item = wordList.ToArray()[id];
                _currentEuDbIndex = item.DbIndex;
                ReloadPage();
                _index = id;
                return;
            }
            // 4, 到达末尾时，返到起始位置
            id = 0;
            _currentEuDbIndex = wordList.ToArray()[id].DbIndex;
            ReloadPage();
            _index = id;
            return;
        }

        private void FindPrevWordBookItem(QuavefenConstants.IntentType sType)
        {
            // Walks the groups in order, keeping in tempItem the last item seen before the current
            // one. In the current group it stops at the current item, each earlier group leaves
            // its last item, and the first group after the current item was found ends the walk.
            // With groups A=[a1,a2] and B=[b1] and b1 current, the result is a2 in group A.
            var needSkipFlag = false;
            EuCustomizeListItem tempItem = null;
            var srcList = sType == QuavefenConstants.IntentType.WordDetailWordList ? App.ViewModel.WordBookList : App.ViewModel.NoteList;
            IList<StudyWordGroup<StudyGroupItemModel>> safeList = srcList ?? srcList.ToList();
            foreach (var wordBookList in safeList)
            {
                if (Equals(wordBookList.Key, _groupKey)) //找到所在组
                {
                    foreach (StudyGroupItemModel item in wordBookList)
                    {
                        if (Equals(item.Customize.DbIdx, _currentEuDbIndex))
                        {
                            needSkipFlag = true;
                            break;
                        }
                        tempItem = item.Customize;
                    }
                    continue;
                }
                if (needSkipFlag) //已知上一项
                {
                    break;
                }
                if (wordBookList.Any())
                { //前一组的最后一项
                    tempItem = ((StudyGroupItemModel)wordBookList.Last()).Customize;
                }
            }

            // When nothing precedes the current item, the walk wraps to the last item of the last
            // group; with a1 current in the example above that is b1.
            if (tempItem == null)
            {
                var lastList = safeList.Last();
                if (lastList.Any())
                {
                    tempItem = ((StudyGroupItemModel)lastList.Last()).Customize;
                }
            }

            // The group key follows the chosen item, so a step into another group keeps _groupKey
            // right for the next press.
            if (tempItem != null)
            {
                _currentEuDbIndex = tempItem.DbIdx;
                _groupKey = GroupKeyOf(safeList, tempItem);
            }
        }

        private void FindNextWordBookItem(QuavefenConstants.IntentType sType)
        {
            // Walks the groups in order. In the current group, the item after the current one
            // wins. If the current one is last, the first item of the next non-empty group is
            // taken. If nothing follows, it wraps to the first item of the first non-empty group.
            // With A=[a1,a2] and B=[b1], a2 gives b1 and b1 gives a1.
            var needSkipFlag = false;
            EuCustomizeListItem tempItem = null;
            var srcList = sType == QuavefenConstants.IntentType.WordDetailWordList ? App.ViewModel.WordBookList : App.ViewModel.NoteList;
            IList<StudyWordGroup<StudyGroupItemModel>> safeList = srcList ?? srcList.ToList();
            foreach (var wordBookList in safeList)
            {
                if (Equals(wordBookList.Key, _groupKey)) //找到所在组
                {
                    foreach (StudyGroupItemModel item in wordBookList)
                    {
                        if (Equals(item.Customize.DbIdx, _currentEuDbIndex))
                        {
                            needSkipFlag = true;
                            continue;
                        }
                        if (needSkipFlag)
                        {
                            tempItem = item.Customize;
                            break;
                        }
                    }
                    continue;
                }
                if (needSkipFlag)
                {
                    if (tempItem != null) //已知下一项
                    {
                        break;
                    }
                    if (wordBookList.Any())
                    { //还没有item，又允许了跳跃
                        tempItem = ((StudyGroupItemModel)wordBookList[0]).Customize;
                        break;
                    }
                }
            }

            if (tempItem == null)
            {
                foreach (var wordBookList in safeList)
                {
                    if (wordBookList.Any())
                    {
                        tempItem = ((StudyGroupItemModel)wordBookList[0]).Customize;
                        break;
                    }
                }
            }

            // With every group empty, the entry and group key stay unchanged.
            if (tempItem == null)
            {
                return;
            }
            _currentEuDbIndex = tempItem.DbIdx;
            _groupKey = GroupKeyOf(safeList, tempItem);
        }

        private static string GroupKeyOf(IList<StudyWordGroup<StudyGroupItemModel>> groups, EuCustomizeListItem item)
        {
            // Finds the group holding the item by comparing with ==. The item always comes from
            // one of these groups, so First finds a match.
            return (string)groups.First(g => g.Cast<StudyGroupItemModel>().Any(i => i.Customize == item)).Key;
        }

        private ObservableCollection<SearchItemViewModel> FindNextWordList()
        {
            // Only search and history sources have a flat list, and all other sources get null.
            // The buttons handle word-book and note lists before calling this.
            switch (_sourceType)
            {
                case QuavefenConstants.IntentType.WordDetailSearch:
                    return App.ViewModel.SearchResults;
                case QuavefenConstants.IntentType.WordDetailHistory:
                    return App.ViewModel.HistoryWordList;
            }
            return null;
        }

        private async void ShowEditNotePickerAction(object sender, string defaultText)
        {
            try
            {
                // Builds the note editor in code. The grid's first child is the title and its
                // second child is the TextBox, which EditNotePicker_OnConfirmed reads back by
                // index, so this child order must stay. The box is as tall as the page. The stored
                // note is converted with the true flag each time the flyout opens. Any failure is
                // ignored.
                var flyout = new PickerFlyout();
                var txt = new TextBlock();
                txt.Text = LocalizedStrings.PickerEditNoteTitle;
                txt.FontSize = 20;

                var g = new Grid();
                var cd = new ColumnDefinition();
                cd.MinWidth = 60;
                g.ColumnDefinitions.Add(cd);
                txt.HorizontalAlignment = HorizontalAlignment.Center;
                txt.SetValue(Grid.ColumnProperty, 0);
                g.Children.Add(txt);

                var inputBox = new TextBox
                {
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 48, 0, 0),
                    Height = ActualHeight,
                    AcceptsReturn = true
                };
                inputBox.SetValue(Grid.ColumnProperty, 1);
                g.Children.Add(inputBox);

                flyout.Content = g;

                flyout.ConfirmationButtonsVisible = true;
                flyout.Opened += (o, o1) =>
                {
                    inputBox.Text = QuavefenUiHelper.NoteDecodeOrEnCode(defaultText, true);
                };

                flyout.Confirmed += this.EditNotePicker_OnConfirmed;
                await flyout.ShowAtAsync((FrameworkElement)sender);
            }
            catch
            {
                // ignored
            }
        }

        private void EditNotePicker_OnConfirmed(PickerFlyout sender, PickerConfirmedEventArgs args)
        {
            // Reads the TextBox as the grid's second child, converts the text with the false flag,
            // and stores it in the user data, the library and the page, in that order. Then the
            // note list, and the study list page when it is showing notes, are flagged for reload.
            var grid = sender.Content as Grid;
            if (grid == null)
            {
                return;
            }
            var inputBox = grid.Children[1] as TextBox;

            if (inputBox != null)
            {
                var note = QuavefenUiHelper.NoteDecodeOrEnCode(inputBox.Text, false);
                _customizeListItem.Note = note;
                App.ShareQuavefenLibs().AddAnnoNote(_currentEuDbIndex, note);
                SetWebViewNoteAction(note);
                //通知刷新
                App.IsNeedReLoadNoteList = true;
                if (StudyListPage._currentType == QuavefenConstants.IntentType.StudyCategoryNote)
                {
                    StudyListPage.NeedReload = true;
                }
            }
        }

        /// <summary>
        /// 初始化页面设置
        /// </summary>
        private void InitWebViewDataAction()
        {
            // Called from ExpWebView_NavigationCompleted, because the page scripts exist only once
            // the new document has loaded.
            SetWebViewTheme();
            SetWebViewFontSize();
        }

        /// <summary>
        /// 设置笔记
        /// </summary>
        /// <param name="note"></param>
        private void SetWebViewNoteAction(string note)
        {
            // Turns line breaks into <br> and escapes single quotes before passing the note to the
            // script. \r\n is replaced before \n so a Windows line break gives one <br>; for
            // example, a\r\nb becomes a<br>b.
            note = note.Replace("\r\n", "<br>").Replace("\n", "<br>").Replace("\'", "\\\'");
            RunJavaScriptAction("setNoteAction", new[] { note });
        }

        /// <summary>
        /// 设置页面上的星星状态
        /// </summary>
        private void SetWebViewRateAction()
        {
            // Passes the stored rating as a string to initStarView.
            RunJavaScriptAction("initStarView", new[] { _customizeListItem.Rating.ToString() });
        }

        /// <summary>
        /// 设置学习级别
        /// </summary>
        /// <param name="rate"></param>
        /// <param name="initpage">页面初始化是否用上级别</param>
        private void SetWebViewStudyRate(int rate, bool initpage)
        {
            // -1 hides the stars, and any other rate is passed to showSV. toggleSV runs afterwards
            // only during page setup and only with a positive rate; the calls in this page pass
            // false.
            if (rate == -1)
            {
                RunJavaScriptAction("hideStarView", null);
            }
            else
            {
                RunJavaScriptAction("showSV", new[] { rate.ToString() });
            }
            if (initpage && rate > 0)
            {
                RunJavaScriptAction("toggleSV", null);
            }
        }

        /// <summary>
        /// 设置背景颜色
        /// </summary>
        private void SetWebViewTheme()
        {
            // Colors the page background behind the WebView by theme index: 0 light gray, 1
            // blue-gray, 2 parchment. Any other index keeps the current background.
            switch (App.AppSettings.ThemeSwitchIndex)
            {
                case 0: //浅灰系
                    Background = new SolidColorBrush(Color.FromArgb(255, 246, 246, 246));
                    break;
                case 1: //蓝灰系
                    Background = new SolidColorBrush(Color.FromArgb(255, 51, 55, 59));
                    break;
                case 2: //羊皮系
                    Background = new SolidColorBrush(Color.FromArgb(255, 246, 239, 220));
                    break;
            }
        }

        private void SetWebViewFontSize()
        {
            // The size comes from the settings as a string and is passed unchanged to setFontSize.
            string fontSize = App.AppSettings.DetailFontSize();
            RunJavaScriptAction("setFontSize", new[] { fontSize });
        }

        private void SpeechButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Speaks the word shown in the popup; nothing happens before any word has been tapped.
            if (_tapEuDbIndex == null)
            {
                return;
            }
            this.SpeechAction(_tapEuDbIndex);
        }


        private void StarButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_tapEuDbIndex == null)
            {
                return;
            }
            // Toggles the tapped entry between unrated and rating 1. It updates the local copy and
            // the star binding directly, since the user data is not reread here.
            if (_tapCustomizeListItem.Rating > 0)
            {
                App.ShareQuavefenLibs().AddStudyRating(_tapEuDbIndex, 0);
                this.StarButton.DataContext = false;
                _tapCustomizeListItem.Rating = 0;
            }
            else
            {
                App.ShareQuavefenLibs().AddStudyRating(_tapEuDbIndex, 1);
                this.StarButton.DataContext = true;
                _tapCustomizeListItem.Rating = 1;
            }
        }

        /// <summary>
        /// 弹出窗点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Tapping the popup text opens that entry in the page. The popup closes, the current
            // entry and its scroll position are saved for back, and the tapped entry loads.
            DismissSimpleExpPopUpAction();
            PushAction(_currentEuDbIndex);
            _currentEuDbIndex = _tapEuDbIndex;
            ReloadPage();
        }

        /// <summary>
        /// 单词点击操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TapWordTextBox_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Tapping the popup's word reads it aloud, once a word has been looked up.
            if (_tapEuDbIndex == null)
            {
                return;
            }
            SpeechAction(_tapEuDbIndex);
        }

        /// <summary>
        /// 朗读单词
        /// </summary>
        private async void SpeechAction(EuDBIndex dbIndex, int libid = -1)
        {
            // Each call takes a new file name from fileSeed, which is shared with the sound links.
            // Entries with RecordType 0 or above speak the library's current cg line instead of
            // the word. libid defaults to -1. The file is played only when SpeakLine reports
            // success.
            fileSeed++;
            var toFileName = "voice" + fileSeed + ".mp3";
            if (dbIndex.RecordType >= 0) //指示cg型字典
            {
                var line = App.ShareQuavefenLibs().GetCurrentCGSpeakLine();
                var getFlag = await App.ShareQuavefenLibs().SpeakLine(line, libid, toFileName);
                if (getFlag)
                {
                    PlayVoiceFile(toFileName);
                }
            }
            else
            {
                var getFlag = await App.ShareQuavefenLibs().SpeakLine(dbIndex.Word, libid, toFileName);
                if (getFlag)
                {
                    PlayVoiceFile(toFileName);
                }
            }
        }

        /// <summary>
        /// 隐藏释义框
        /// </summary>
        private void DismissSimpleExpPopUpAction()
        {
            // Resets light dismiss and the star binding along with closing, so the next lookup
            // starts from the defaults.
            SimpleExpPopup.IsLightDismissEnabled = false;
            SimpleExpPopup.IsOpen = false; // 隐藏弹出窗
            this.StarButton.DataContext = false;
        }
    }
}
