/*
 * Collects the app's shared constants: the IntentType enum for where a page or action was entered
 * from, string keys for passing values between pages, numeric sentinels for dictionary and
 * study-category ids, and endpoint templates. Most members are const; the OAUTH_ fields at the end
 * are public static strings that can be reassigned at runtime. Several templates carry
 * string.Format placeholders whose argument order callers must follow.
 */
namespace Quavefen.Support
{
    /// <summary>
    /// A static class, so it only holds members and can't be instantiated.
    /// </summary>
    public static class QuavefenConstants
    {
        /// <summary>
        /// Only the first member has an explicit value and the rest count up from 0:
        /// WordDetailNoteList is 4, EditGroupFromAdd 5 and StudyCategoryQueryHistory 11. Inserting
        /// or reordering members changes the numbers of every member after the change.
        /// </summary>
        public enum IntentType
        {
            /// <summary>
            /// 来自外部调用 app
            /// </summary>
            WordDetailAppJump = 0,
            /// <summary>
            /// 来自单词本
            /// </summary>
            WordDetailSearch,
            /// <summary>
            /// 来自历史记录
            /// </summary>
            WordDetailHistory,
            /// <summary>
            /// 来自词库
            /// </summary>
            WordDetailWordList,
            /// <summary>
            /// 来自开词笔记
            /// </summary>
            WordDetailNoteList,

            /// <summary>
            /// 来自添加 group 时
            /// </summary>
            EditGroupFromAdd,
            /// <summary>
            /// 来自编辑 group 信息时
            /// </summary>
            EditGroupFromEdit,

            /// <summary>
            /// 来自设置页面 并且是登录
            /// </summary>
            SettingPageLoginAction,
            /// <summary>
            /// 设置页面，并且是购买操作
            /// </summary>
            SettingPagePurAction,

            /// <summary>
            /// 背单词 StudyCategory 
            /// </summary>
            StudyCategoryStudyWord,
            /// <summary>
            /// 笔记 Note
            /// </summary>
            StudyCategoryNote,
            /// <summary>
            /// 查询历史记录 History 
            /// </summary>
            StudyCategoryQueryHistory
        }

        #region query page

        /// <summary>
        /// Parameter keys for the query page. QueryIntentEditType and QueryIntentEditGroup drop the
        /// query_intent_ prefix, so code must match on the values, not on the naming pattern.
        /// </summary>
        public const string QueryIntentSourceType = "query_intent_source_type";
        public const string QueryIntentDbindex = "query_intent_dbindex";
        public const string QueryIntentGroupkey = "query_intent_groupkey";
        public const string QueryIntentIteminfo = "query_intent_item_info";
        public const string QueryIntentEditType = "edit_type";
        public const string QueryIntentEditGroup = "edit_group_item";
        
        // 从哪里来
        public const int DBIDX_TAG_WordSuggestion = -10;
        /// <summary>
        /// Source tags take the distinct negative values -10 to -6, apart from DictMainDicFileId 1
        /// and MainDbOnlineDownloadId -1234.
        /// </summary>
        public const int DBIDX_TAG_CgSuggestion = -9;
        public const int DBIDX_TAG_LocalNotFound = -8;
        public const int DBIDX_TAG_SkipAddHistory = -7;
        public const int DBIDX_TAG_ShowCurrentLibOnly = -6;

        public const int DictMainDicFileId = 1;
        public const int MainDbOnlineDownloadId = -1234;

        /// <summary>
        /// Includes the leading dot, so it can be appended straight to a file name.
        /// </summary>
        public const string EudbExtension = ".eudb";

        public const string DictBaseUri = "http://www.dictionary-web.example/winrt/";
        public const string DictUrlCommandLasty = "cmd://lastY/";
        public const string DictUrlCommandNavback = "cmd/nav/popView";
        public const string DictUrlCommandStudyflag = "cmd/studyflag";
        public const string DictUrlCommandEditNote = "cmd/doEditNote";
        #endregion

        #region Dict manage
        public const string DictManageIntentExpOrder = "dictmanage_intent_expOrder";
        public const string DictManageIntentSpeechOrder = "dictmanage_intent_speechOrder";
        public const string DictManageOnlineList = "dictmanage_onlinelist";
        public const string DictManageCategoryList = "dictmanage_categorylist";
        public const string DictManageCategory = "dictmanage_category";
        public const string DictManageIntentDictInfo = "dictmanage_intent_dictinfo";
        #endregion

        #region StudyCategory Pivot
        /// <summary>
        /// Key strings for the study pivot; TranslateType is the only one in mixed case.
        /// </summary>
        public const string LastSelectedCategoryId = "lastSelectedCategoryId"; 
        public const string WordOrderType = "word_list_order_type";
        public const string QueryHistoryOrderType = "history_list_order_type";
        public const string NoteOrderType = "note_list_order_type";
        public const string TranslateType = "TranslateType";
       

        /// <summary>
        /// List type codes 0, 1 and 2.
        /// </summary>
        public const int CusListTypeStudyRate = 0;
        public const int CusListTypeHistory = 1;
        public const int CusListTypeAnnotation = 2;

        /// <summary>
        /// Category ids History -3, Note -2 and All -1 sit below Default 0, and all four are
        /// distinct.
        /// </summary>
        public const int StudyCategoryHistory = -3;
        public const int StudyCategoryNote = -2;
        public const int StudyCategoryAll = -1;
        public const int StudyCategoryDefault = 0;
        #endregion

        #region Setting
        /*Setting page intent params*/
        public const string SettingIntentType = "setting_intent_type";

        /*StudyTabCategory intent param */
        public const string StudyCategoryIntentType = "studyCategory_intent_type";
        public const string StudyCategoryID = "studyCategory_id";
        public const string StudyCategoryTitle = "studyCategory_title";

        /// <summary>
        /// {0} takes the dictionary id.
        /// </summary>
        public const string DictDownloadBaseUrl = "http://api.dictionary-portal.example/api/v2/dictlib/download?dict_id={0}";
        public const string SuggestUrl = "http://api.dictionary-portal.example/api/v2/appsupport/sendsuggestion";
        /// <summary>
        /// Placeholders run opposite to text order: {0} fills appid and {1} fills productid, so
        /// string.Format(DictOnLineListUrl, appId, productId) puts each value in its place.
        /// </summary>
        public const string DictOnLineListUrl = "http://api.dictionary-portal.example/api/v2/dictlib/list?db_engine=11&serialcode=&client=IPHONE&ver=6.2.0&productid={1}&appid={0}";
        public const string ReviewOnlineUrl = "http://api.dictionary-portal.example/api/v2/recite/booklist?lang_id={0}";
        
        /// <summary>
        /// The login and register templates end at username=, so the user name is appended by
        /// concatenation, not formatting.
        /// </summary>
        public const string LoginBaseUrl = "https://api.dictionary-portal.example/api/v2/auth/authorize?username=";
        public const string RegisterBaseUrl = "https://api.dictionary-portal.example/api/v2/auth/newaccount?username=";

        public const string AuthOpenIdLogin = "https://api.dictionary-portal.example/api/v2/auth/LoginAccountWithOpenId";
        public const string KWbAuthorizeUrl = "https://api.weibo.com/oauth2/authorize";
        public const string KWbAccessTokenUrl = "https://api.weibo.com/oauth2/access_token";

        /// <summary>
        /// Takes the client id as {0}; the access-token template below takes client id, client
        /// secret and code as {0}, {1} and {2}, and the user-info template takes the access token
        /// as {0}.
        /// </summary>
        public const string KTencentAuthorizeUrl = "https://graph.qq.com/oauth2.0/authorize?response_type=code&client_id={0}&redirect_uri=http://www.dictionary-portal.example&scope=get_user_info&display=mobile";
        public const string KTencentAccessTokenUrl = "https://graph.qq.com/oauth2.0/token?grant_type=authorization_code&client_id={0}&client_secret={1}&code={2}&state=quavefen&redirect_uri=http://www.dictionary-portal.example";
        public const string KTencentUserInfoUrl = "https://graph.qq.com/oauth2.0/me?access_token={0}";

        public const string SugEmail = "sug_last_email";

        /// <summary>
        /// Key strings; UserExpirein maps to the single word expirein.
        /// </summary>
        public const string UserExpirein = "expirein";
        public const string UserToken = "token";
        public const string UserId = "userid";
        public const string UserAccount = "account";
        public const string LastSyncUpdateTime = "last_sync_time";

        /// <summary>
        /// {0} fills appkey and {1} fills userid.
        /// </summary>
        public const string UrlMobilePurchase = "http://www.dictionary-portal.example/payment/mobile_dict?appkey={0}&userid={1}";

        public const string AppKey = "YOUR_APP_KEY";

        public const string ProductId = "23";

        public const string LangId = "3";
        
        /// <summary>
        /// app key value 分配需要
        /// </summary>
        public static string OAUTH_WEIBO_AppKey = "YOUR_WEIBO_APP_KEY";

        /// <summary>
        /// app security value from weibo 分配需要
        /// </summary>
        public static string OAUTH_WEIBO_AppSecret = "YOUR_WEIBO_APP_SECRET";
        /// <summary>
        /// redirect_uri adress
        /// </summary>
        public static string OAUTH_WEIBO_RedirectUri = "http://dict.dictionary-web.example";

        /// <summary>
        ///  QQ KEY
        /// </summary>
        public static string OAUTH_QQ_AppKey = "YOUR_QQ_APP_KEY";
        /// <summary>
        /// Like the other OAUTH_ fields, this is a mutable static field, not a const, so any code
        /// can reassign it at runtime and later reads see the new value.
        /// </summary>
        public static string OAUTH_QQ_AppSecret = "YOUR_QQ_APP_SECRET";
        
        #endregion
    }

   
}
