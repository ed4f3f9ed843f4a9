/*
 * Exposes each piece of UI text as a read-only static string property whose getter passes one
 * fixed resource key to GetText. GetText asks the Resources_language map first and uses the
 * default resource map only when that lookup comes back null or empty, so a language map can
 * override any subset of keys one at a time. Nothing is cached: every property read repeats the
 * lookup. Both loaders are static, built once when the class is first used, and every property
 * depends on them.
 */
using Windows.ApplicationModel.Resources;
namespace Quavefen
{
    /// <summary>
    /// Provides access to string resources.
    /// </summary>
    public class LocalizedStrings
    {
        /// <summary>
        /// Loader for the app's default resource map. GetText consults it second, as the fallback
        /// for any key the language map leaves null or empty.
        /// </summary>
        private static readonly ResourceLoader ResourceLoader =
           new ResourceLoader();

        /// <summary>
        /// Loader for the named map Resources_language, consulted first on every lookup. If either
        /// static initializer throws, the type fails to initialize and every property of the class
        /// throws with it.
        /// </summary>
        private static readonly ResourceLoader ResourceLoaderLanguage =
          new ResourceLoader("Resources_language");
        #region runtime support
        /// <summary>
        /// Like every property in this class it has only a getter, so the text changes only through
        /// the resource maps, never by assignment.
        /// </summary>
        public static string AppTitle
        {
            get
            {
                return GetText("Application_Title");
            }
        }

        /// <summary>
        /// The four main pivot labels read ordinal keys, not named ones: Search reads
        /// PivotItem_One, WordList PivotItem_Two, Translate PivotItem_Three and Review
        /// PivotItem_Four. Renaming a pivot property leaves its key unchanged.
        /// </summary>
        public static string MainPagePivotSearch
        {
            get
            {
                return GetText("PivotItem_One");
            }
        }
        /// <summary>
        /// Second pivot label; the key holds its position, so moving the pivot does not move the
        /// text.
        /// </summary>
        public static string MainPagePivotWordList
        {
            get
            {
                return GetText("PivotItem_Two");
            }
        }
        public static string MainPagePivotTranslate
        {
            get
            {
                return GetText("PivotItem_Three");
            }
        }
        /// <summary>
        /// Fourth pivot label, read from PivotItem_Four.
        /// </summary>
        public static string MainPagePivotReview
        {
            get
            {
                return GetText("PivotItem_Four");
            }
        }

        /// <summary>
        /// The key is spelled Page_DictMange and must match the resource entry letter for letter;
        /// any other spelling misses in both maps.
        /// </summary>
        public static string PageDictManageTitle
        {
            get
            {
                return GetText("Page_DictMange");
            }
        }

        /// <summary>
        /// Reuses the Page_DictMange prefix of the title above with an _Online suffix, so both
        /// entries must keep that exact stem.
        /// </summary>
        public static string PageDictOnlineListTitle
        {
            get
            {
                return GetText("Page_DictMange_Online");
            }
        }
        /// <summary>
        /// The group pages read Page_Group and Page_Group_Edit, but the add title below does not
        /// follow this pattern.
        /// </summary>
        public static string PageGroupListTitle
        {
            get
            {
                return GetText("Page_Group");
            }
        }
        public static string PageGroupEditTitle
        {
            get
            {
                return GetText("Page_Group_Edit");
            }
        }
        /// <summary>
        /// PageGroupAddTitle reads Page_AddStudy rather than a Page_Group key, so the group-add
        /// title must be edited in the resources under Page_AddStudy.
        /// </summary>
        public static string PageGroupAddTitle
        {
            get
            {
                return GetText("Page_AddStudy");
            }
        }

        /// <summary>
        /// Shares the Page_AddStudy stem with PageGroupAddTitle but is a separate entry, so the two
        /// texts can differ per language.
        /// </summary>
        public static string PageAddStudyWordChoseGroup
        {
            get
            {
                return GetText("Page_AddStudyWord_ChoseGroup");
            }
        }

        public static string PageSettingTitle
        {
            get
            {
                return GetText("Page_setting_title");
            }
        }

        /// <summary>
        /// This and ApplicationBarSetting further down read different keys, AppBar_Button_Setting
        /// and ApplicationBar_Setting, so each needs its own translation.
        /// </summary>
        public static string AppBarButtonSetting
        {
            get
            {
                return GetText("AppBar_Button_Setting");
            }
        }

        /// <summary>
        /// The login labels read Login_*_Title keys; MainCreateRegLabel below also sits under that
        /// prefix, reading Login_Create_Title rather than a Reg key.
        /// </summary>
        public static string MainLoginQQLabel
        {
            get
            {
                return GetText("Login_QQ_Title");
            }
        }

        public static string MainLoginSinaLabel
        {
            get
            {
                return GetText("Login_Sina_Title");
            }
        }

        public static string MainLoginRegLabel
        {
            get
            {
                return GetText("Login_Reg_Title");
            }
        }

        /// <summary>
        /// Reads Login_Create_Title; the property name says Reg, the key says Create.
        /// </summary>
        public static string MainCreateRegLabel
        {
            get
            {
                return GetText("Login_Create_Title");
            }
        }

        /// <summary>
        /// The key is written sync_last_updateTime, with a lower-case start and a camel-case tail,
        /// and must be kept in that exact form in both maps.
        /// </summary>
        public static string SyncLastUpdateTime
        {
            get
            {
                return GetText("sync_last_updateTime");
            }
        }
        /// <summary>
        /// Reads TextBox_Home_Search_Default; the property name says hint, the key says default.
        /// </summary>
        public static string HomeSearchInputHint
        {
            get
            {
                return GetText("TextBox_Home_Search_Default");
            }
        }
        public static string TranslateInputHint
        {
            get
            {
                return GetText("Translate_input_hint");
            }
        }

        /// <summary>
        /// The three translate-type labels are declared One, Three, Two; declaration order has no
        /// effect because each getter stands alone.
        /// </summary>
        public static string TranslateTypeOne
        {
            get
            {
                return GetText("Translate_type_one");
            }
        }
        public static string TranslateTypeThree
        {
            get
            {
                return GetText("Translate_type_three");
            }
        }
        public static string TranslateTypeTwo
        {
            get
            {
                return GetText("Translate_type_two");
            }
        }


        /// <summary>
        /// Reads Word_List_Sort_Type; the individual sort labels sit in the Sort_Type_ keys further
        /// down.
        /// </summary>
        public static string WordListSortType
        {
            get
            {
                return GetText("Word_List_Sort_Type");
            }
        }

        /// <summary>
        /// The four Reg* texts share the Reg_Purchase_ key stem; RegVerNetWorkErrorAlterTitle reads
        /// the same network-error key with a _Title suffix.
        /// </summary>
        public static string RegUnknown
        {
            get
            {
                return GetText("Reg_Purchase_unknown");
            }
        }

        public static string RegVerFail
        {
            get
            {
                return GetText("Reg_Purchase_Ver_Fail");
            }
        }

        public static string RegVerNetWorkError
        {
            get
            {
                return GetText("Reg_Purchase_NetWorkError");
            }
        }

        /// <summary>
        /// Title to go with RegVerNetWorkError; it is a separate entry, so a language map can
        /// override one without the other.
        /// </summary>
        public static string RegVerNetWorkErrorAlterTitle
        {
            get
            {
                return GetText("Reg_Purchase_NetWorkError_Title");
            }
        }


        /// <summary>
        /// Reads Setting_Button_Sync, distinct from the AppBar_Button_Sync and ApplicationBar_Sync
        /// keys used by the app-bar properties.
        /// </summary>
        public static string SettingButtonSync
        {
            get
            {
                return GetText("Setting_Button_Sync");
            }
        }


        public static string SettingLoginTips
        {
            get
            {
                return GetText("Setting_Login_Tips");
            }
        }

        /// <summary>
        /// The Setting_Reg_ texts, this one and the two after it, are three independent entries.
        /// </summary>
        public static string SettingRegTips
        {
            get
            {
                return GetText("Setting_Reg_Tips");
            }
        }

        public static string SettingRegHasCode
        {
            get
            {
                return GetText("Setting_Reg_HasCode");
            }
        }
        public static string SettingRegInputCode
        {
            get
            {
                return GetText("Setting_Reg_InputCode");
            }
        }
        /// <summary>
        /// SettingAboutLine1 to Line4 are four independent lookups. Because fallback works per key,
        /// a language map holding only some of them yields about text whose lines come from
        /// different maps.
        /// </summary>
        public static string SettingAboutHomepage
        {
            get
            {
                return GetText("Setting_About_Homepage");
            }
        }
        /// <summary>
        /// The digit in Setting_About_Line1 is part of the key, not an index GetText interprets.
        /// </summary>
        public static string SettingAboutLine1
        {
            get
            {
                return GetText("Setting_About_Line1");
            }
        }
        public static string SettingAboutLine2
        {
            get
            {
                return GetText("Setting_About_Line2");
            }
        }
        public static string SettingAboutLine3
        {
            get
            {
                return GetText("Setting_About_Line3");
            }
        }
        public static string SettingAboutLine4
        {
            get
            {
                return GetText("Setting_About_Line4");
            }
        }
        /// <summary>
        /// Reads Setting_Add_Comment; like every property here, a key missing from both maps gives
        /// whatever the default loader returns for it.
        /// </summary>
        public static string SettingAddComment
        {
            get
            {
                return GetText("Setting_Add_Comment");
            }
        }
        /// <summary>
        /// Heading text for the auto-clean option; the four choice labels One to Four follow as
        /// separate entries, declared in the order Four, One, Three, Two with no effect.
        /// </summary>
        public static string SettingAutoCleanCache
        {
            get
            {
                return GetText("Setting_Auto_Clean_Cache");
            }
        }
        public static string SettingAutoCleanFour
        {
            get
            {
                return GetText("Setting_Auto_Clean_Four");
            }
        }
        public static string SettingAutoCleanOne
        {
            get
            {
                return GetText("Setting_Auto_Clean_One");
            }
        }
        public static string SettingAutoCleanThree
        {
            get
            {
                return GetText("Setting_Auto_Clean_Three");
            }
        }
        public static string SettingAutoCleanTwo
        {
            get
            {
                return GetText("Setting_Auto_Clean_Two");
            }
        }
        /// <summary>
        /// Auto pop keyboard and auto speak labels read Setting_Auto_ keys that match their
        /// property names.
        /// </summary>
        public static string SettingAutoPopKeyBoard
        {
            get
            {
                return GetText("Setting_Auto_Pop_KeyBoard");
            }
        }
        public static string SettingAutoSpeakWord
        {
            get
            {
                return GetText("Setting_Auto_Speak_Word");
            }
        }

        public static string SettingAutoSync
        {
            get
            {
                return GetText("Setting_Auto_Sync");
            }
        }

        /// <summary>
        /// The check, clean-cache, clean-history and clean-word-list labels all read Setting_ keys
        /// matching their property names word for word.
        /// </summary>
        public static string SettingCheckNewVersion
        {
            get
            {
                return GetText("Setting_Check_New_Version");
            }
        }
        public static string SettingCleanCacheNow
        {
            get
            {
                return GetText("Setting_Clean_Cache_Now");
            }
        }
        public static string SettingCleanHistory
        {
            get
            {
                return GetText("Setting_Clean_History");
            }
        }
        public static string SettingCleanWordList
        {
            get
            {
                return GetText("Setting_Clean_WordList");
            }
        }

        /// <summary>
        /// Reads Setting_Clean_NoteList, a separate entry from the word-list key above.
        /// </summary>
        public static string SettingCleanNoteList
        {
            get
            {
                return GetText("Setting_Clean_NoteList");
            }
        }



        /// <summary>
        /// Reads Setting_Detail_Touch_Query; the next property also uses the Setting_Detail_Touch_
        /// stem.
        /// </summary>
        public static string SettingDetailTouchQuery
        {
            get
            {
                return GetText("Setting_Detail_Touch_Query");
            }
        }
        /// <summary>
        /// SettingDetailShowPop reads Setting_Detail_Touch_ShowPop; the key carries Touch although
        /// the property name does not.
        /// </summary>
        public static string SettingDetailShowPop
        {
            get
            {
                return GetText("Setting_Detail_Touch_ShowPop");
            }
        }
        /// <summary>
        /// Reads Setting_Exp_CHT, whose key keeps the upper-case CHT of the property name.
        /// </summary>
        public static string SettingExpCHT
        {
            get
            {
                return GetText("Setting_Exp_CHT");
            }
        }
        /// <summary>
        /// Five font-size labels, named One to Five. There are as many labels as font sizes in
        /// MappingFont in QuavefenAppSettings.
        /// </summary>
        public static string SettingFontSizeFive
        {
            // In the settings class MappingFont holds 12, 14, 16, 18 and 24 at indexes 0 to 4, and
            // the default font index 1 selects 14.
            get
            {
                return GetText("Setting_font_size_five");
            }
        }
        public static string SettingFontSizeFour
        {
            get
            {
                return GetText("Setting_font_size_four");
            }
        }
        public static string SettingFontSizeOne
        {
            get
            {
                return GetText("Setting_font_size_one");
            }
        }
        public static string SettingFontSizeThree
        {
            get
            {
                return GetText("Setting_font_size_three");
            }
        }
        public static string SettingFontSizeTwo
        {
            get
            {
                return GetText("Setting_font_size_two");
            }
        }

        /// <summary>
        /// Reads Setting_GeneralPivot_Title, written as one word GeneralPivot.
        /// </summary>
        public static string SettingGeneralPivotTitle
        {
            get
            {
                return GetText("Setting_GeneralPivot_Title");
            }
        }
        public static string SettingLicenseFail
        {
            get
            {
                return GetText("Setting_License_Fail");
            }
        }
        /// <summary>
        /// MachineCode and MachineCode1 are two distinct keys; the trailing 1 is part of the key
        /// name.
        /// </summary>
        public static string SettingLicenseMachineCode
        {
            get
            {
                return GetText("Setting_License_MachineCode");
            }
        }
        public static string SettingLicenseMachineCode1
        {
            get
            {
                return GetText("Setting_License_MachineCode1");
            }
        }
        public static string SettingLicensePay
        {
            get
            {
                return GetText("Setting_License_Pay");
            }
        }
        /// <summary>
        /// The purchase line and purchase URL texts are separate entries under Setting_License_.
        /// </summary>
        public static string SettingLicensePurchaseLine
        {
            get
            {
                return GetText("Setting_License_PurchaseLine");
            }
        }
        /// <summary>
        /// Reads Setting_License_PurchaseURL with upper-case URL in the key. The text is returned
        /// as stored; nothing here checks that it is a well-formed address.
        /// </summary>
        public static string SettingLicensePurchaseUrl
        {
            get
            {
                return GetText("Setting_License_PurchaseURL");
            }
        }
        /// <summary>
        /// RegStatus and RegStatus1 are two separate entries, like the machine-code pair above.
        /// </summary>
        public static string SettingLicenseRegStatus
        {
            get
            {
                return GetText("Setting_License_RegStatus");
            }
        }
        public static string SettingLicenseRegStatus1
        {
            get
            {
                return GetText("Setting_License_RegStatus1");
            }
        }

        /// <summary>
        /// Reads Setting_License_BottomTips; the word Scan in the property name is not in the key.
        /// </summary>
        public static string SettingLicenseScanBottomTips
        {
            get
            {
                return GetText("Setting_License_BottomTips");
            }
        }

        /// <summary>
        /// Reads Setting_License_Scan, separate from the bottom-tips entry above it.
        /// </summary>
        public static string SettingLicenseScan
        {
            get
            {
                return GetText("Setting_License_Scan");
            }
        }
        public static string SettingLicenseSuccess
        {
            get
            {
                return GetText("Setting_License_Success");
            }
        }
       
        /// <summary>
        /// Reads Setting_Activate_With_Account, with words matching the property name.
        /// </summary>
        public static string SettingActivateWithAccount
        {
            get
            {
                return GetText("Setting_Activate_With_Account");
            }
        }
        public static string SettingListShowDetail
        {
            get
            {
                return GetText("Setting_List_Show_Detail");
            }
        }
        public static string SettingLoginButton
        {
            get
            {
                return GetText("Setting_Login_Button");
            }
        }
        
        /// <summary>
        /// Password and user-name labels; the empty-field texts further down use
        /// Setting_Page_Empty_ keys instead.
        /// </summary>
        public static string SettingLoginPassWord
        {
            get
            {
                return GetText("Setting_Login_PassWord");
            }
        }
        public static string SettingLoginUserName
        {
            get
            {
                return GetText("Setting_Login_UserName");
            }
        }
        public static string SettingPageCleanCache
        {
            get
            {
                return GetText("Setting_Page_Clean_Cache");
            }
        }
        public static string SettingPageCleanHistory
        {
            get
            {
                return GetText("Setting_Page_Clean_History");
            }
        }
        public static string SettingPageDeleteAllWord
        {
            get
            {
                return GetText("Setting_Page_Delete_All_Word");
            }
        }
        /// <summary>
        /// SettingPageEmptyPassWord and SettingPageEmptyUserName read separate entries, so each
        /// empty-field text is translated on its own.
        /// </summary>
        public static string SettingPageEmptyPassWord
        {
            get
            {
                return GetText("Setting_Page_Empty_PassWord");
            }
        }
        public static string SettingPageEmptyUserName
        {
            get
            {
                return GetText("Setting_Page_Empty_UserName");
            }
        }
        public static string SettingPageLoginInfoError
        {
            get
            {
                return GetText("Setting_Page_Login_Info_Error");
            }
        }
        /// <summary>
        /// The cancel and delete texts here read Setting_Page_Message_Btn_ keys, which are distinct
        /// from the MessageBox_Button_ keys used by AlertYES and AlertNO.
        /// </summary>
        public static string SettingPageMessageBtnCancel
        {
            get
            {
                return GetText("Setting_Page_Message_Btn_Cancel");
            }
        }
        public static string SettingPageMessageBtnDelete
        {
            get
            {
                return GetText("Setting_Page_Message_Btn_Delete");
            }
        }
        /// <summary>
        /// The three sign-out texts are separate Setting_Page_SignOut_ entries: not-save, save and
        /// tip.
        /// </summary>
        public static string SettingPageSignOutNotSaveInfo
        {
            get
            {
                return GetText("Setting_Page_SignOut_Not_Save_Info");
            }
        }
        public static string SettingPageSignOutSaveInfo
        {
            get
            {
                return GetText("Setting_Page_SignOut_Save_Info");
            }
        }
        public static string SettingPageSignOutTip
        {
            get
            {
                return GetText("Setting_Page_SignOut_Tip");
            }
        }
        public static string SettingPageUser
        {
            get
            {
                return GetText("Setting_Page_User");
            }
        }
        /// <summary>
        /// Four settings pivot titles under Setting_Pivot_Title_: About, Account, Dict and Reg.
        /// </summary>
        public static string SettingPivotTitleAbout
        {
            get
            {
                return GetText("Setting_Pivot_Title_About");
            }
        }
        public static string SettingPivotTitleAccount
        {
            get
            {
                return GetText("Setting_Pivot_Title_Account");
            }
        }
        public static string SettingPivotTitleDict
        {
            get
            {
                return GetText("Setting_Pivot_Title_Dict");
            }
        }
        public static string SettingPivotTitleReg
        {
            get
            {
                return GetText("Setting_Pivot_Title_Reg");
            }
        }
        public static string SettingRegisterButton
        {
            get
            {
                return GetText("Setting_Register_Button");
            }
        }
        /// <summary>
        /// The key is spelled Setting_Screen_Roation, the same as the property name, and must stay
        /// in step with the resource entry.
        /// </summary>
        public static string SettingScreenRoation
        {
            get
            {
                return GetText("Setting_Screen_Roation");
            }
        }
        public static string SettingSignOutButton
        {
            get
            {
                return GetText("Setting_SignOut_Button");
            }
        }
        public static string SettingTextKeyBoard
        {
            get
            {
                return GetText("Setting_Text_KeyBoard");
            }
        }
        /// <summary>
        /// Three theme labels, Dark, Light and Sepia, each read from its own Setting_Theme_ key.
        /// </summary>
        public static string SettingThemeDark
        {
            get
            {
                return GetText("Setting_Theme_Dark");
            }
        }
        public static string SettingThemeLight
        {
            get
            {
                return GetText("Setting_Theme_Light");
            }
        }
        public static string SettingThemeSepia
        {
            get
            {
                return GetText("Setting_Theme_Sepia");
            }
        }
        /// <summary>
        /// Reads Setting_theme_switch with a lower-case theme, unlike the Setting_Theme_ keys just
        /// above.
        /// </summary>
        public static string SettingThemeSwitch
        {
            get
            {
                return GetText("Setting_theme_switch");
            }
        }
        public static string SettingUseSystemColor
        {
            get
            {
                return GetText("Setting_Use_System_Color");
            }
        }
        /// <summary>
        /// Reads Setting_word_detail_font_size, which is lower case after the Setting_ prefix.
        /// </summary>
        public static string SettingWordDetailFontSize
        {
            get
            {
                return GetText("Setting_word_detail_font_size");
            }
        }

        

        /// <summary>
        /// Four sort labels read Sort_Type_ keys: Category, Letter, Star_Level and Time.
        /// </summary>
        public static string SortTypeCategory
        {
            get
            {
                return GetText("Sort_Type_Category");
            }
        }
        public static string SortTypeLetter
        {
            get
            {
                return GetText("Sort_Type_Letter");
            }
        }
        public static string SortTypeStarLevel
        {
            get
            {
                return GetText("Sort_Type_Star_Level");
            }
        }
        public static string SortTypeTime
        {
            get
            {
                return GetText("Sort_Type_Time");
            }
        }

        /// <summary>
        /// The key spelling Suggest_Cotent belongs to the resource entry; the empty-error key below
        /// extends the same stem.
        /// </summary>
        public static string SuggestCotent
        {
            get
            {
                return GetText("Suggest_Cotent");
            }
        }

        public static string SuggestCotentEmptyError
        {
            get
            {
                return GetText("Suggest_Cotent_Empty_Error");
            }
        }

        /// <summary>
        /// Mail-address label; the empty-mail error is the separate Suggest_Mail_Empty_Error entry.
        /// </summary>
        public static string SuggestMailAddr
        {
            get
            {
                return GetText("Suggest_Mail_Addr");
            }
        }
        public static string SuggestMailEmptyError
        {
            get
            {
                return GetText("Suggest_Mail_Empty_Error");
            }
        }
        public static string SuggestTip
        {
            get
            {
                return GetText("Suggest_Tip");
            }
        }

        /// <summary>
        /// Reads Empty_Tips, separate from the Alert_ keys that follow.
        /// </summary>
        public static string EmptyTips
        {
            get
            {
                return GetText("Empty_Tips");
            }
        }

        public static string AlertTips
        {
            get
            {
                return GetText("Alert_Tips");
            }
        }
        /// <summary>
        /// AlertYES reads MessageBox_Button_YES and AlertNO reads MessageBox_Button_Cancel, so the
        /// no text is whatever the cancel entry holds.
        /// </summary>
        public static string AlertYES
        {
            get
            {
                return GetText("MessageBox_Button_YES");
            }
        }
        public static string AlertNO
        {
            get
            {
                return GetText("MessageBox_Button_Cancel");
            }
        }
        /// <summary>
        /// Reads Alert_Need_Login; the property name adds First, but the key does not.
        /// </summary>
        public static string AlertNeedLoginFirst
        {
            get
            {
                return GetText("Alert_Need_Login");
            }
        }
        public static string AlertErrorEmail
        {
            get
            {
                return GetText("Alert_Error_Email");
            }
        }
        /// <summary>
        /// The Toast_ texts are separate entries for sync, login and register start, progress and
        /// outcome.
        /// </summary>
        public static string ToastSyncStart
        {
            get
            {
                return GetText("Toast_Sync_Start");
            }
        }
        /// <summary>
        /// Reads Toast_Sync_loding; the property name says Loading, but the key keeps this
        /// spelling.
        /// </summary>
        public static string ToastSyncLoading
        {
            get
            {
                return GetText("Toast_Sync_loding");
            }
        }
        public static string ToastSyncSuccess
        {
            get
            {
                return GetText("Toast_Sync_Success");
            }
        }
        public static string ToastSyncFail
        {
            get
            {
                return GetText("Toast_Sync_Fail");
            }
        }
        public static string ToastLoginSuccess
        {
            get
            {
                return GetText("Toast_Login_Success");
            }
        }
        public static string ToastLoginFail
        {
            get
            {
                return GetText("Toast_Login_Fail");
            }
        }
        /// <summary>
        /// The register toasts read the shorter Toast_Reg_ stem, not Toast_Register_.
        /// </summary>
        public static string ToastRegisterSuccess
        {
            get
            {
                return GetText("Toast_Reg_Success");
            }
        }
        public static string ToastRegisterFail
        {
            get
            {
                return GetText("Toast_Reg_Fail");
            }
        }
        /// <summary>
        /// Reads Toast_ThemeChange_Relunch, matching the property name's spelling.
        /// </summary>
        public static string ToastThemeChangeRelunch
        {
            get
            {
                return GetText("Toast_ThemeChange_Relunch");
            }
        }

       

        /// <summary>
        /// Pop-menu labels under PopMenu_: Delete, Edit, Open and Open_Deatail.
        /// </summary>
        public static string PopMenuDelete
        {
            get
            {
                return GetText("PopMenu_Delete");
            }
        }
        public static string PopMenuEdit
        {
            get
            {
                return GetText("PopMenu_Edit");
            }
        }
        public static string PopMenuOpen
        {
            get
            {
                return GetText("PopMenu_Open");
            }
        }
        /// <summary>
        /// Reads PopMenu_Open_Deatail; that spelling must match the resource entry exactly.
        /// </summary>
        public static string PopMenuOpenDetail
        {
            get
            {
                return GetText("PopMenu_Open_Deatail");
            }
        }

        /// <summary>
        /// Reads PopMenu_SetDefualtGroup, spelled as in the property name.
        /// </summary>
        public static string PopMenuSetDefualtGroup
        {
            get
            {
                return GetText("PopMenu_SetDefualtGroup");
            }
        }

        /// <summary>
        /// The ApplicationBarButton* properties read AppBar_Button_ keys, not ApplicationBar_ keys.
        /// </summary>
        public static string ApplicationBarButtonCancel
        {
            get
            {
                return GetText("AppBar_Button_Cancel");
            }
        }
        public static string ApplicationBarButtonCategory
        {
            get
            {
                return GetText("AppBar_Button_Category");
            }
        }
        public static string ApplicationBarButtonCopy
        {
            get
            {
                return GetText("AppBar_Button_Copy");
            }
        }
        public static string ApplicationBarButtonHistory
        {
            get
            {
                return GetText("AppBar_Button_History");
            }
        }
        public static string ApplicationBarButtonHome
        {
            get
            {
                return GetText("AppBar_Button_Home");
            }
        }
        public static string ApplicationBarButtonLevel
        {
            get
            {
                return GetText("AppBar_Button_Level");
            }
        }
        public static string ApplicationBarButtonList
        {
            get
            {
                return GetText("AppBar_Button_List");
            }
        }
        public static string ApplicationBarButtonListen
        {
            get
            {
                return GetText("AppBar_Button_Listen");
            }
        }
        public static string ApplicationBarButtonNote
        {
            get
            {
                return GetText("AppBar_Button_Note");
            }
        }
        public static string ApplicationBarButtonSave
        {
            get
            {
                return GetText("AppBar_Button_Save");
            }
        }
        public static string ApplicationBarButtonSend
        {
            get
            {
                return GetText("AppBar_Button_Send");
            }
        }
        public static string ApplicationBarButtonSync
        {
            get
            {
                return GetText("AppBar_Button_Sync");
            }
        }
        public static string ApplicationBarButtonTranslate
        {
            get
            {
                return GetText("AppBar_Button_Translate");
            }
        }

        /// <summary>
        /// Uses the ApplicationBar_MenuItem_ stem, distinct from AppBar_Button_Category read by
        /// ApplicationBarButtonCategory.
        /// </summary>
        public static string ApplicationBarMenuItemCategory
        {
            get
            {
                return GetText("ApplicationBar_MenuItem_Category");
            }
        }

        /// <summary>
        /// ApplicationBarToolsMenu reads AppBar_Button_ToolMenu, singular Tool.
        /// </summary>
        public static string ApplicationBarToolsMenu
        {
            get
            {
                return GetText("AppBar_Button_ToolMenu");
            }
        }

        /// <summary>
        /// ApplicationBarSetting and ApplicationBarSync read ApplicationBar_ keys, separate from
        /// the AppBar_Button_ entries with similar names.
        /// </summary>
        public static string ApplicationBarSetting
        {
            get
            {
                return GetText("ApplicationBar_Setting");
            }
        }

        public static string ApplicationBarSync
        {
            get
            {
                return GetText("ApplicationBar_Sync");
            }
        }

        /// <summary>
        /// The list-edit and list-remove labels read AppBar_Button_List_ keys that extend
        /// AppBar_Button_List.
        /// </summary>
        public static string ApplicationBarListEdit
        {
            get
            {
                return GetText("AppBar_Button_List_Edit");
            }
        }


        public static string ApplicationBarListRemove
        {
            get
            {
                return GetText("AppBar_Button_List_Remove");
            }
        }

        /// <summary>
        /// The dictionary-manage app-bar labels read AppBar_Button_DictManage_ keys: Sort,
        /// Download, Import and Search. ApplicationBarAdd reads plain AppBar_Button_Add.
        /// </summary>
        public static string ApplicationBarDictSort
        {
            get
            {
                return GetText("AppBar_Button_DictManage_Sort");
            }
        }

        public static string ApplicationBarAdd
        {
            get
            {
                return GetText("AppBar_Button_Add");
            }
        }

        public static string ApplicationBarDictDownload
        {
            get
            {
                return GetText("AppBar_Button_DictManage_Download");
            }
        }

        public static string ApplicationBarDictImport
        {
            get
            {
                return GetText("AppBar_Button_DictManage_Import");

            }
        }

        public static string ApplicationBarDictSearch
        {
            get
            {
                return GetText("AppBar_Button_DictManage_Search");
            }
        }

        /// <summary>
        /// Reads Button_Content_AddGroup; the property name mentions StudyCategory, the key does
        /// not.
        /// </summary>
        public static string ButtonContentAddStudyCategoryGroup
        {
            get
            {
                return GetText("Button_Content_AddGroup");
            }
        }

        /// <summary>
        /// ButtonContentRemoveStudyWord reads the generic Button_Content_Delete entry.
        /// </summary>
        public static string ButtonContentRemoveStudyWord
        {
            get
            {
                return GetText("Button_Content_Delete");
            }
        }
        #endregion

        #region Dict Manage

        /// <summary>
        /// Download start and finish texts are two DictManage_Download_ entries.
        /// </summary>
        public static string DictManageDownloadStart
        {
            get
            {
                return GetText("DictManage_Download_Start");
            }
        }

        public static string DictManageDownloadFinish
        {
            get
            {
                return GetText("DictManage_Download_Finish");
            }
        }


        /// <summary>
        /// Reads Dict_Search_hint, not a key named after TexBox.
        /// </summary>
        public static string DictSearchTexBoxDefault
        {
            get
            {
                return GetText("Dict_Search_hint");
            }
        }

        /// <summary>
        /// Returned as the raw template; no arguments are substituted here, so any placeholders in
        /// the text are left for the caller to fill.
        /// </summary>
        public static string DictCategoryListCountFormat
        {
            get { return GetText("Dict_Category_Count_format"); }
        }

        #endregion

        #region picker 控件展示内容
        /// <summary>
        /// Reads Picker_EditNote_Title, the only entry in the picker group.
        /// </summary>
        public static string PickerEditNoteTitle
        {
            get
            {
                return GetText("Picker_EditNote_Title");
            }
        }
        #endregion


        #region Dict Query 

        /// <summary>
        /// Two suggestion texts, under Dict_CgOrg_Suggestion and Dict_CgOrg_Suggestion1; the
        /// trailing 1 is part of the key.
        /// </summary>
        public static string DictCgOrgSuggestion
        {
            get
            {
                return GetText("Dict_CgOrg_Suggestion");
            }
        }
        public static string DictCgOrgSuggestion1
        {
            get
            {
                return GetText("Dict_CgOrg_Suggestion1");
            }
        }

        /// <summary>
        /// Reads Dict_NoFound, spelled without a t.
        /// </summary>
        public static string DictNoFound
        {
            get
            {
                return GetText("Dict_NoFound");
            }
        }
        #endregion

        #region 结合 常驻strings_zh(en, zh-cht) 和 resource_language 里取值
        /// <summary>
        /// 为了解决国际化语言切换方法：当 resource language file 内存在语言资源项  优先取国际化语言文件内容 否则 取常驻文件 
        /// </summary>
        public static string GetText(string key)
        {
            // Example: for Toast_Sync_Success the language map is tried first; if it holds that
            // entry, its text is returned and the default map is never consulted.
            string resultString = ResourceLoaderLanguage.GetString(key);
            // Null and empty both count as a miss, so an entry in the language map whose text is
            // deliberately empty cannot override the default map.
            if (!string.IsNullOrEmpty(resultString))
            {
                return resultString;
            }
            // The fallback result is returned unchecked, so a key absent from both maps comes back
            // as whatever the default loader returns for it.
            return ResourceLoader.GetString(key);
        }

        #endregion
    }
}
