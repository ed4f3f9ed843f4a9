/*
 * Runs the settings page: it binds the theme and font pickers to App.AppSettings, shows the
 * account and license panels from values read through App.RetrieveSettings, and sends button
 * clicks to login, logout, sync, clearing of stored lists, purchase and license activation. Login
 * goes through the static LoginEventHandler, whose callback can then open PurchasePage or call
 * VerifyLicensePackage. License codes reach VerifyFinish from the text box, the Enter key, or
 * ZXingPage and PurchasePage, once this page registers itself as their VerifyFinishDelegagte.
 * Verification results refresh the panels through ReloadLicStatus and move the pivot back to index
 * 3. The orientation handler is attached in OnNavigatedTo and removed in OnNavigatedFrom.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Quavefen.Common;
using Windows.System;
using Quavefen.Support;
using Quavefen.Support.UI;
using Windows.ApplicationModel;
using Windows.Graphics.Display;
using Windows.UI.Xaml.Navigation;
using Windows.ApplicationModel.Store;


namespace Quavefen.Pages
{
    public sealed partial class SettingPage : Page, ZXingPage.IVerifyFinishDelegagte
    {
        private readonly NavigationHelper _navigationHelper;
        /// <summary>
        /// Assigned outside this page. LoginUser returns without doing anything while this is null,
        /// and otherwise calls it with the login flag, the page's progress bar and a completion
        /// callback.
        /// </summary>
        public static App.LoginActionEventHandler LoginEventHandler;
        /// <summary>
        /// Selects which branch DoLibsAction runs. The four values match the sync, clear-history,
        /// clear-study-list and clear-notes buttons.
        /// </summary>
        enum ActionEnum
        {
            SyncLocalWord,
            CleanSearchHistory,
            CleanStudyList,
            CleanNote
        }

        /// <summary>
        /// Holds the last code that typing sent to VerifyFinish. When the handler rewrites Text,
        /// TextChanged fires again with the same text, and this check keeps that second event from
        /// verifying again.
        /// </summary>
        private string _lastTextBoxRegCode;

        /// <summary>
        /// List order matters here: the combo box's SelectedIndex is stored as-is in
        /// ThemeSwitchIndex, so position 0 of this list is the value 0 read back on the next start.
        /// </summary>
        private List<string> _themeItemSource;
        /// <summary>
        /// Same rule as the theme list: position n in this list is stored as DetailPageFontSize n.
        /// </summary>
        private List<string> _fontSizeItemSource;
        public SettingPage()
        {
            InitializeComponent();
            // With Required caching the frame keeps this instance, so the constructor and
            // InitPageDataAction run once rather than on every visit.
            NavigationCacheMode = NavigationCacheMode.Required;
            _navigationHelper = new NavigationHelper(this, false);
            InitPageDataAction();
        }

        private void InitPageDataAction()
        {
            _themeItemSource = new List<string>
                {
                    QuavefenResourcesHelper.GetText("Setting_Theme_Light"),
                    QuavefenResourcesHelper.GetText("Setting_Theme_Dark"),
                    QuavefenResourcesHelper.GetText("Setting_Theme_Sepia")
                };

            _fontSizeItemSource = new List<string>
                {
                    QuavefenResourcesHelper.GetText("Setting_font_size_one"),
                    QuavefenResourcesHelper.GetText("Setting_font_size_two"),
                    QuavefenResourcesHelper.GetText("Setting_font_size_three"),
                    QuavefenResourcesHelper.GetText("Setting_font_size_four"),
                    QuavefenResourcesHelper.GetText("Setting_font_size_five")
                };

            SettingThemeComboBox.ItemsSource = _themeItemSource;
            SettingThemeComboBox.ItemTemplate = ComTemplate;
            // The stored index is applied before SelectionChanged is attached, so setting the
            // initial value does not write back to settings or show the relaunch toast.
            SettingThemeComboBox.SelectedIndex = App.AppSettings.ThemeSwitchIndex;
            SettingThemeComboBox.SelectionChanged += Theme_SelectionChanged;

            SettingFontComboBox.ItemsSource = _fontSizeItemSource;
            SettingFontComboBox.ItemTemplate = ComTemplate;
            // Attached after the initial index for the same reason as the theme picker.
            SettingFontComboBox.SelectedIndex = App.AppSettings.DetailPageFontSize;
            SettingFontComboBox.SelectionChanged += Font_SelectionChanged;

            // Both panels are set once here. Later changes come from the login callback, the
            // logout handler and the license verification paths, each of which calls these methods
            // again.
            ReloadAccountStatus();
            ReloadLicStatus();

            //书店版本号
            var appVersion = Package.Current.Id.Version;
            var versionStr = $"{appVersion.Major}.{appVersion.Minor}.{appVersion.Build}.{appVersion.Revision}";
            TextBlockVersion.Text = string.Format(LocalizedStrings.GetText("Setting_About_Line2"), versionStr, App.ShareQuavefenLibs().GetMainDictVersion());
        }

        private void Theme_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listPicker = sender as ComboBox;
            // Only the index is saved here. Nothing on this page reapplies the theme; the toast
            // tells the user about the change instead.
            App.AppSettings.ThemeSwitchIndex = listPicker.SelectedIndex;
            App.ShowTextToast(LocalizedStrings.ToastThemeChangeRelunch);
        }

        private void Font_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listPicker = sender as ComboBox;
            if (listPicker != null)
            {
                App.AppSettings.DetailPageFontSize = listPicker.SelectedIndex;
            }
        }

        private void ReloadAccountStatus()
        {
            // Being logged in is judged only by whether an "expirein" value exists. The logout
            // handler removes it, and after that this method shows the logged-out panel.
            var loginExist = App.RetrieveSettings("expirein");
            if (loginExist != null)
            {
                this.LoginNotExistPanel.Visibility = Visibility.Collapsed;
                this.LoginExistPanel.Visibility = Visibility.Visible;
                string resourceText = QuavefenResourcesHelper.GetText("Setting_Page_User");
                this.displayUserBox.Text = $"{resourceText}:  {App.RetrieveSettings("account")}";
            }
            else
            {
                this.LoginNotExistPanel.Visibility = Visibility.Visible;
                this.LoginExistPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void ReloadLicStatus()
        {
            // Both the stored flag must be the string "True" and the library must report a pro
            // version; if either check fails, the registration entry panel is shown.
            if (Equals(App.RetrieveSettings("MAIN_Licensed"), "True") && App.ShareQuavefenLibs().IsProVersion())
            {
                this.RegContent.Visibility = Visibility.Collapsed;
                this.RegSuccessPanel.Visibility = Visibility.Visible;
                string purchaseCode = (string)App.RetrieveSettings("MAIN_SerialCode");

                // A code of 32 or more characters is shown as the account name plus the first 18
                // characters of userid. A shorter or null code is appended to the label as-is, and
                // a null code adds nothing after the label.
                if (purchaseCode != null && purchaseCode.Length >= 32)
                {
                    var account = (string)App.RetrieveSettings("account");
                    var userid = (string)App.RetrieveSettings("userid");
                    this.textBlockLicenseCode.Text = string.Format(LocalizedStrings.GetText("Setting_LicenseInfo3"), account, userid.Substring(0, 18));
                }
                else
                {
                    this.textBlockLicenseCode.Text = LocalizedStrings.GetText("Setting_LicenseInfo1") + purchaseCode;
                }
            }
            else
            {
                this.RegSuccessPanel.Visibility = Visibility.Collapsed;
                this.RegContent.Visibility = Visibility.Visible;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Attached on every arrival and removed in OnNavigatedFrom. Because the page is
            // cached, the removal keeps handlers from stacking up across visits.
            DisplayInformation.GetForCurrentView().OrientationChanged += OnOrientationChanged;
            TransitionStoryboardState();
            // The parameter is expected to be a dictionary with the "setting_intent_type" key. A
            // login intent opens pivot item 2, a purchase intent opens item 3, and any other
            // intent leaves the current item.
            if (e.Parameter != null)
            {
                var parameters = (Dictionary<string, object>)e.Parameter;
                var intentType = (QuavefenConstants.IntentType)parameters["setting_intent_type"];
                switch (intentType)
                {
                    case QuavefenConstants.IntentType.SettingPageLoginAction:
                        MainPivot.SelectedIndex = 2;
                        break;
                    case QuavefenConstants.IntentType.SettingPagePurAction:
                        MainPivot.SelectedIndex = 3;
                        break;
                }
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            DisplayInformation.GetForCurrentView().OrientationChanged -= OnOrientationChanged;
        }

        private void OnOrientationChanged(DisplayInformation sender, object args)
        {
            TransitionStoryboardState();
        }

        private void TransitionStoryboardState()
        {
            var orientation = DisplayInformation.GetForCurrentView().CurrentOrientation;
            // Portrait and PortraitFlipped map to "Portrait". Every other orientation, including
            // None, maps to "Landscape". Passing false switches states without transitions.
            string stateName = orientation == DisplayOrientations.Portrait || orientation == DisplayOrientations.PortraitFlipped
                ? "Portrait"
                : "Landscape";
            VisualStateManager.GoToState(this, stateName, false);
        }

        #region Event UI

        private void MainPivotSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void Button_Suggest_Click(object sender, RoutedEventArgs e)
        {
            App.StartPageAction(this, typeof(SuggestPage), null);
        }

        private void Button_DeleteAllUserStudyWord_Click(object sender, RoutedEventArgs e)
        {
            DoLibsAction(ActionEnum.CleanStudyList);
        }

        private void Button_Sync_Click(object sender, RoutedEventArgs e)
        {
            DoLibsAction(ActionEnum.SyncLocalWord);
        }

        private void Button_Login_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            string tagValue = button.Tag as string;

            // A Tag of "login" starts the login path (isLogin true). Any other tag, or none,
            // passes false.
            LoginUser("button", Equals(tagValue, "login"));
        }

        private void LoginUser(string loginAction, bool isLogin)
        {
            // IsLogining is not set here. The callback resets it to false, so this guard relies on
            // whatever sets it elsewhere.
            if (LoginEventHandler == null || App.IsLogining)
            {
                return;
            }
            // Taps on the logged-out panel stay off until the callback turns them back on.
            LoginNotExistPanel.IsTapEnabled = false;
            App.LoginCallbackEventHandler loginCallback = success =>
            {
                this.ProgressBar.Visibility = Visibility.Collapsed;
                //登陆成功，提示用户可以进行同步了
                App.StartSyncWordAction(false, null);
                App.IsLogining = false;
                ReloadAccountStatus();
                LoginNotExistPanel.IsTapEnabled = true;
                // The follow-up depends on who called: "purchase" comes from the purchase button
                // or the 402 dialog, "activate" from the activate button, and "button" does
                // nothing more.
                if (loginAction == "purchase")
                {
                    // 某些情况下购买软件

                    PurchasePage.VerifyFinishDelegagte = this;
                    App.StartPageAction(this, typeof(PurchasePage), null);
                }
                else if (loginAction == "activate")
                {
                    // 某些情况下激活软件
                    VerifyLicensePackage("");
                }
            };
            LoginEventHandler(isLogin, this.ProgressBar, loginCallback);
        }

        private async void Button_Logout_Click(object sender, RoutedEventArgs e)
        {
            // The logout panel is shown while the prompt is open and hidden again once logout and
            // the cleanup finish.
            this.LoginExistPanel.Visibility = Visibility.Collapsed;
            this.LogoutPanel.Visibility = Visibility.Visible;

            var msgResult = await MessageBoxHelper.ShowAsync(QuavefenResourcesHelper.GetText("Setting_Page_SignOut_Tip"), LocalizedStrings.AlertTips, MessageBoxButton.YesNo);
            if (msgResult == MessageBoxResult.Yes)
            {
                // Yes logs out with false. No logs out with true, which the existing comment below
                // describes as also cleaning local study words, and marks the word list for
                // reload. Both answers then clear the sync time and the four account keys.
                await App.ShareQuavefenLibs().LogOut(false);
            }

            if (msgResult == MessageBoxResult.No)
            {
                //logout and clean local user study word
                await App.ShareQuavefenLibs().LogOut(true);
                App.IsNeedReLoadWordList = true;
            }

            this.LogoutPanel.Visibility = Visibility.Collapsed;
            App.SaveSettings("last_sync_time", null);
            var settings = ApplicationData.Current.LocalSettings;
            settings.Values.Remove("account");
            settings.Values.Remove("expirein");
            settings.Values.Remove("userid");
            settings.Values.Remove("token");
            // With "expirein" removed, this call always shows the logged-out panel.
            ReloadAccountStatus();
        }

        private void Button_ClearNoteList_Click(object sender, RoutedEventArgs e)
        {
            DoLibsAction(ActionEnum.CleanNote);
        }

        private void Button_ClearHistory_Click(object sender, RoutedEventArgs e)
        {
            DoLibsAction(ActionEnum.CleanSearchHistory);
        }

        private void ToggleSwitchChecked_Landscape(object sender, RoutedEventArgs e)
        {
            App.UpdateRotationAction();
        }

        private void ToggleSwitchChecked_UseSystemColor(object sender, RoutedEventArgs e)
        {
            App.WpLog("Click");
            App.UpdateAppColorAction();
            // The flag is set after the update call, so other code can see that system color
            // handling was changed.
            App.IsUpdateSystemColor = true;
        }

        /// <summary>
        /// The button's Tag holds the last chosen index, and -1 is treated as 0. Example: Tag -1
        /// and the user picks 2, so lastIndex is 0 and currentIndex is 2. The button then shows
        /// pickerSource[2], Tag becomes 2, and action runs.
        /// </summary>
        private async void ShowListPickerAction(DataTemplate itemTemplate, List<string> pickerSource,
            FrameworkElement targetElement, Action action)
        {
            var button = targetElement as Button;
            var lastIndex = button != null && (int) button.Tag == -1 ? 0 : (int) button.Tag;
            var lpf = new ListPickerFlyout
            {
                ItemTemplate = itemTemplate,
                ItemsSource = pickerSource
            };
            // The selection is applied when the flyout opens, so the list appears with the
            // previous choice highlighted.
            lpf.Opened += (sender, o) => { lpf.SelectedIndex = lastIndex; };
            await lpf.ShowAtAsync(targetElement);
            var currentIndex = lpf.SelectedIndex;
            // -1 means the flyout closed without a choice. Choosing the same item again also skips
            // the update and the action.
            if (currentIndex != -1)
            {
                if (lastIndex != currentIndex)
                {
                    button.Content = pickerSource[currentIndex];
                    button.Tag = currentIndex;
                    action.Invoke();
                }
            }
        }

        /// <summary>
        /// Sync starts at once. Each clear action first asks Yes/No, using the Setting_Clean_Format
        /// text filled with the item's name, and only a Yes result starts the work.
        /// </summary>
        private async void DoLibsAction(ActionEnum enumAction)
        {
            switch (enumAction)
            {
                case ActionEnum.SyncLocalWord:
                    App.StartSyncWordAction(true, null);
                    break;
                case ActionEnum.CleanSearchHistory:
                    var msgResult =
                        await
                            MessageBoxHelper.ShowAsync(
                                string.Format(QuavefenResourcesHelper.GetText("Setting_Clean_Format"),
                                    QuavefenResourcesHelper.GetText("Setting_Clean_History")), LocalizedStrings.AlertTips,
                                MessageBoxButton.YesNo);
                    if (msgResult == MessageBoxResult.Yes)
                    {
                        // The Task is started without being awaited, so the clearing runs on the
                        // thread pool while the UI stays free. The reload flags tell other pages
                        // to refresh their lists.
                        var cleanHistoryListTask = new Task(async () =>
                        {
                            App.ShareQuavefenLibs().ClearHistoryList();
                            App.IsNeedReLoadHistoryList = App.IsNeedReLoadWordList = true;
                        });
                        cleanHistoryListTask.Start();
                    }
                    break;
                case ActionEnum.CleanStudyList:
                    var msgResult1 =
                        await
                            MessageBoxHelper.ShowAsync(
                                string.Format(QuavefenResourcesHelper.GetText("Setting_Clean_Format"),
                                    QuavefenResourcesHelper.GetText("Setting_Clean_WordList")), LocalizedStrings.AlertTips,
                                MessageBoxButton.YesNo);
                    if (msgResult1 == MessageBoxResult.Yes)
                    {
                        var studyListTask = new Task(async () =>
                        {
                            // StudyCategoryAll is passed, so the clear covers every study category
                            // rather than one.
                            App.ShareQuavefenLibs().ClearStudyList(QuavefenConstants.StudyCategoryAll);
                            App.IsNeedReLoadWordList = true;
                        });
                        studyListTask.Start();
                    }
                    break;
                case ActionEnum.CleanNote:
                    var msgResult2 =
                        await
                            MessageBoxHelper.ShowAsync(
                                string.Format(QuavefenResourcesHelper.GetText("Setting_Clean_Format"),
                                    QuavefenResourcesHelper.GetText("Setting_Clean_NoteList")), LocalizedStrings.AlertTips,
                                MessageBoxButton.YesNo);
                    if (msgResult2 == MessageBoxResult.Yes)
                    {
                        var cleanNoteListTask = new Task(() =>
                        {
                            // Only the note reload flag is set here, unlike the history branch,
                            // which also flags the word list.
                            App.ShareQuavefenLibs().ClearAnnoList();
                            App.IsNeedReLoadNoteList = true;
                        });
                        cleanNoteListTask.Start();
                    }
                    break;
            }
        }

        private async void Button_PurchaseLicense_Click(object sender, RoutedEventArgs e)
        {
            var userid = (string)App.RetrieveSettings("userid");
            // Purchasing needs a stored userid. Without one, the user sees a message and is sent
            // to login with the "purchase" follow-up, and the callback then opens PurchasePage.
            if (string.IsNullOrEmpty(userid))
            {
                await MessageBoxHelper.ShowAsync(LocalizedStrings.GetText("Activate_No_UserAccount"), LocalizedStrings.GetText("Alert_Tips"), MessageBoxButton.OK);
                LoginUser("purchase", false);
            }
            else
            {
                // Registering this page lets PurchasePage report a code back through VerifyFinish.
                PurchasePage.VerifyFinishDelegagte = this;
                App.StartPageAction(this, typeof(PurchasePage), null);
            }
        }

        private async void Button_ActivateWithAccount_Click(object sender, RoutedEventArgs e)
        {
            var userid = (string)App.RetrieveSettings("userid");
            // Activation also needs a userid; without one, login runs with the "activate"
            // follow-up, whose callback calls VerifyLicensePackage("").
            if (string.IsNullOrEmpty(userid))
            {
                await MessageBoxHelper.ShowAsync(LocalizedStrings.GetText("Activate_No_UserAccount"), LocalizedStrings.GetText("Alert_Tips"), MessageBoxButton.OK);
                LoginUser("activate", false);
            }
            else
            {
                VerifyLicensePackage("");
            }
        }

        private void Button_ScanRegisterBarcode_Click(object sender, RoutedEventArgs e)
        {
            App.WpLog("Click");
            // set delegate for unlock purchase
            ZXingPage.VerifyFinishDelegagte = this;
            App.StartPageAction(this, typeof(ZXingPage), null);
        }

        private async void TextBoxRegCodeTextChanged(object sender, TextChangedEventArgs e)
        {
            //定位到未编辑字符串的位置，确保编辑状态和之前相同。

            var pos = this.textBoxRegCode.SelectionStart;
            // Assigning Text moves the caret, so the selection is saved first and restored
            // afterwards, keeping the cursor where the user was typing.
            var length = this.textBoxRegCode.SelectionLength;
            this.textBoxRegCode.Text = this.textBoxRegCode.Text.Trim().ToUpper();

            this.textBoxRegCode.SelectionLength = length;
            this.textBoxRegCode.SelectionStart = pos;

            // Verification while typing needs all three: text different from the last verified
            // text, an enabled box, and at least 15 characters. Typing the 15th character
            // therefore triggers one check, and failures show no toast.
            if (_lastTextBoxRegCode != this.textBoxRegCode.Text && this.textBoxRegCode.IsEnabled &&
                this.textBoxRegCode.Text.Length >= 15)
            {
                _lastTextBoxRegCode = this.textBoxRegCode.Text;
                await VerifyFinish(this.textBoxRegCode.Text, false);
            }
        }

        private async void TextBoxRegCodeKeyUp(object sender, KeyRoutedEventArgs e)
        {
            // Enter verifies whatever is in the box, skipping the length and repeat checks, and
            // shows a failure toast.
            if (e.Key == VirtualKey.Enter)
            {
                await VerifyFinish(this.textBoxRegCode.Text, true);
            }
        }

        /// <summary>
        /// Returns false for an empty code, for result 0 and for any exception (which is logged),
        /// and true for every other result, including -1. Its UI follow-up is posted to this page's
        /// dispatcher.
        /// </summary>
        public async Task<bool> VerifyFinish(string code, bool showFailToast = true)
        {
            try
            {
                if (string.IsNullOrEmpty(code))
                {
                    return false;
                }
                // This fixed literal skips StartVerifyLicense and instead requests the license
                // package with a fixed verify code.
                if (code == "tingok")
                {
                    return await VerifyLicensePackage("000000");
                }
                else
                {
                    var verifyResult = await App.ShareQuavefenLibs().StartVerifyLicense(code);
                    if (verifyResult == 0)
                    {
                        if (showFailToast)
                        {
                            App.ShowTextToast(LocalizedStrings.RegVerFail);
                            // When failures are shown, the pivot is also sent back to item 3.
                            DelayRestorePageIndexAction(3);
                        }
                        return false;
                    }
                    await
                        Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                            () =>
                            {
                                DelayRestorePageIndexAction(3);
                                // -1 shows a toast with this device's machine code, and 1 shows
                                // the success dialog and refreshes the license panels. Any other
                                // nonzero result only moves the pivot back.
                                if (verifyResult == -1)
                                {
                                    var deviceCode = App.ShareQuavefenLibs().GetMachineCode();
                                    App.WpLog(deviceCode);
                                    string shareResultTips = string.Format(QuavefenResourcesHelper.GetText("Setting_License_Fail_NetWork"), deviceCode);
                                    MessageBoxHelper.ShowToastTips(shareResultTips);
                                }
                                else if (verifyResult == 1)
                                {
                                    MessageBoxHelper.ShowAsync(LocalizedStrings.GetText("Setting_LicenseInfo2"), LocalizedStrings.GetText("Setting_LicenseInfo/Text"), MessageBoxButton.OK);
                                    ReloadLicStatus();
                                }
                            });
                    return true;
                }
            }
            catch (Exception ex)
            {
                App.WpLog(ex);
            }
            return false;
        }

        /// <summary>
        /// Shows the progress bar for the duration of the request. 200 means success, 206 starts
        /// email-code confirmation, 402 offers another login or a purchase, and any other code
        /// produces a message that includes it. Only 200 returns true.
        /// </summary>
        private async Task<bool> VerifyLicensePackage(string verifyCode)
        {
            Windows.UI.Core.DispatchedHandler errorHandler = null;
            ProgressBar.Visibility = Visibility.Visible;
            int verifyResult = await App.ShareQuavefenLibs().GetLicensePackage(verifyCode);

            ProgressBar.Visibility = Visibility.Collapsed;
            if (verifyResult == 200)
            {
                MessageBoxHelper.ShowAsync(LocalizedStrings.GetText("Setting_LicenseInfo2"), LocalizedStrings.GetText("Setting_LicenseInfo/Text"), MessageBoxButton.OK);
                ReloadLicStatus();
                return true;
            }
            if (verifyResult == 206)
            {
                var verifyMessage = (string)App.RetrieveSettings("AccountVerifyResultLine");
                // Nothing happens for 206 if the stored result line is null or empty.
                if (!string.IsNullOrEmpty(verifyMessage))
                {
                    string[] msgArray = verifyMessage.Split("¿".ToCharArray());
                    var verifyDialog = new ContentDialog()
                    {
                        Tag = msgArray[0],//未加密的验证码
                        ContentTemplate = this.VerifyCodeDialogTemplate,
                        PrimaryButtonText = LocalizedStrings.AlertYES,
                        IsPrimaryButtonEnabled = true,
                        DataContext = msgArray[1]//加密过的验证码
                    };

                    // The dialog is not awaited, and the primary-button handler is attached right
                    // after the show call returns.
                    verifyDialog.ShowAsync();
                    verifyDialog.PrimaryButtonClick += verifyCodeDialog_PrimaryButtonClick;
                }

            }
            else if (verifyResult == 402)//验证的账户和设备码已经绑定到了另外的账户上
            {
                // errorHandler is always null at this point, so the ?? assigns and posts the
                // lambda. The two commands start login with the "purchase" follow-up (isLogin
                // true) or reuse the purchase button handler.
                await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, errorHandler ??
                    (errorHandler = () =>
                    {
                        var dialog = new Windows.UI.Popups.MessageDialog("验证失败", "当前的学习账号无法激活软件");
                        dialog.Commands.Add(new Windows.UI.Popups.UICommand("使用其他账号登录",
                            cmd => { LoginUser("purchase", true); }));
                        dialog.Commands.Add(new Windows.UI.Popups.UICommand("购买软件", cmd => { Button_PurchaseLicense_Click(null, null); }));
                        dialog.ShowAsync();
                    }));
            }
            else
            {
                MessageBoxHelper.ShowAsync(string.Format("可能是服务器正在维护，请稍后再试。({0})", verifyResult), "验证失败", MessageBoxButton.OK);
            }
            return false;
        }

        /// <summary>
        /// Static, so it is shared across page instances. It is written by the text box in the
        /// dialog template and read when the dialog's primary button is clicked.
        /// </summary>
        private static string _emailVerifyCodeText;


        private void EmailVerifyCodeTextChanged(object sender, TextChangedEventArgs e)
        {
            _emailVerifyCodeText = (sender as TextBox).Text;
        }

        /// <summary>
        /// Compares the typed text with the code stored in the dialog's Tag. On a match the package
        /// is requested again with that code, so a second 206 opens another dialog and a 200
        /// completes activation.
        /// </summary>
        private void verifyCodeDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            var verifyCode = sender.Tag.ToString();
            if (_emailVerifyCodeText == verifyCode)
            {
                VerifyLicensePackage(verifyCode);
            }
            else
            {
                MessageBoxHelper.ShowAsync("您输入的验证码错误，请稍后重新尝试。", "验证失败", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// The started Task waits 100 ms on the thread pool and then sets the pivot item on the UI
        /// dispatcher, so the change happens after the caller's own UI updates have run.
        /// </summary>
        private void DelayRestorePageIndexAction(int toIndex)
        {
            var delayRestoreTast = new Task(async () =>
            {
                await Task.Delay(100);
                await
                    Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                        () => { MainPivot.SelectedIndex = toIndex; });
            });
            delayRestoreTast.Start();
        }

        private async void Button_RateMe_Click(object sender, RoutedEventArgs e)
        {
            // Builds the store's review link from this app's AppId and asks the system to open it.
            var uri = new Uri("ms-windows-store:reviewapp?appid=" + CurrentApp.AppId);
            await Windows.System.Launcher.LaunchUriAsync(uri);
        }

        #endregion

    }
}
