/*
 * Wraps the dictionary service's HTTP endpoints and the Windows background downloader used for
 * dictionary files. Request methods go through GetAsyncTask or PostAsyncTask, which return the
 * response text or null when anything fails. Their results reach the caller through a
 * RequestDoneDelegate callback: a dictionary of lists (or null), a grouped list, or a bool. The
 * login methods store account, token, expiry and user id with App.SaveSettings. Downloads pass
 * from StartDownloadAction or DiscoverActiveDownloadsAsync into HandleDownloadAsync, which keeps
 * each operation in the shared ActiveDownloads list while it runs. A setting keyed by dictionary
 * id holds the display name, so later removal and rediscovery can find it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Networking.BackgroundTransfer;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System.Profile;
using Windows.Data.Json;
using Windows.Web;
using Quavefen.Support.Utilities;
using Quavefen.Support.UI;
using Quavefen.ViewModels;
using libdict;
using Newtonsoft.Json;
using Quavefen.Entity;

namespace Quavefen.QuavefenApi
{
    /// <summary>
    /// Stateless apart from ActiveDownloads; callers get results only through callbacks or returned
    /// tasks, since most public methods are async void.
    /// </summary>
    public static class QuavefenHttpApi
    {

        /// <summary>
        /// Read only by GetAsyncTask, which treats it as seconds, so a GET may wait up to 500
        /// seconds; PostAsyncTask keeps HttpClient's default timeout.
        /// </summary>
        private const int HttpTimeOut=500;
        /// <summary>
        /// 获取在线词典
        /// </summary>
        /// <param name="expList">已经安装的词典及发音包</param>
        /// <param name="speechList">已经安装的发音包</param>
        /// <param name="doneDelegate">回传结果</param>
        public static async void GetOnlineListAction(ObservableCollection<QuaveFenInfo> expList, ObservableCollection<QuaveFenInfo> speechList, RequestDoneDelegate doneDelegate)
        {
            // Placeholder {1} fills productid with QuavefenConstants.ProductId and {0} fills appid
            // with WP_Product_Id, even though appid comes later in the text.
            var apiFullPath = string.Format("http://api.dictservice.example/api/v2/dictlib/list?db_engine=11&serialcode=&client=IPHONE&ver=6.2.0&productid={1}&appid={0}", QuavefenSetting.WP_Product_Id, Support.QuavefenConstants.ProductId);
            // A null or empty reply goes to the else branch, and the callback receives null
            // instead of a dictionary.
            var retobj = await QuavefenHttpApi.GetAsyncTask(new Uri(apiFullPath));
            if (!string.IsNullOrEmpty(retobj))
            {
                // list gathers the entries offered for download; tempCategoryList keeps category
                // names in first-seen order, and tempDictionary counts entries per category.
                var list = new ObservableCollection<QuaveFenInfo>();
                var tempCategoryList = new List<string>();
                var tempDictionary = new Dictionary<string, int>();
                JsonArray jsonArray;
                // If the text is not a JSON array, nothing is added, but the callback still
                // receives a dictionary holding two empty lists.
                if (JsonArray.TryParse(retobj, out jsonArray))
                {
                    if (jsonArray.Count > 0)
                    {
                        foreach (var value in jsonArray)
                        {
                            // GetNamedNumber and GetNamedString throw when a field is missing or
                            // has the wrong type, so that one entry is dropped silently and the
                            // loop continues.
                            try
                            {
                                var jo = value.GetObject();
                                // DicPath embeds the numeric dict_id, which a double renders
                                // without a decimal part for whole values, e.g. 42 gives
                                // "dict_id=42"; IsOnlineDict is true only when the category text
                                // equals the localized online label.
                                var thisInfo = new QuaveFenInfo
                                {
                                    DicId = (int)jo.GetNamedNumber("dict_id"),
                                    Name = jo.GetNamedString("name"),
                                    Category = jo.GetNamedString("category"),
                                    Info = jo.GetNamedString("desc"),
                                    Version = (uint)jo.GetNamedNumber("ver"),
                                    RecordCount = (int)jo.GetNamedNumber("rec_count"),
                                    DicType = (int)jo.GetNamedNumber("type"),
                                    DicPath =
                                        $"http://api.dictservice.example/api/v2/dictlib/download?dict_id={jo.GetNamedNumber("dict_id")}",
                                    FileSize = QuavefenUiHelper.FileSizeToStr(jo.GetNamedNumber("file_size")),
                                    IsOnlineDict =
                                        jo.GetNamedString("category") ==
                                        LocalizedStrings.GetText("DictManage_Info_Online")
                                };
                                // An entry counts as installed if either local list holds the same
                                // id at an equal or newer version: local version 3 against remote
                                // 3 is skipped, while local 2 against remote 3 is still listed as
                                // an update.
                                var isInstalled = expList.Any(localDbInfo => localDbInfo.DicId == thisInfo.DicId && localDbInfo.Version >= thisInfo.Version)
                                    || speechList.Any(localDbInfo => localDbInfo.DicId == thisInfo.DicId && localDbInfo.Version >= thisInfo.Version);

                                if (isInstalled)
                                {
                                    continue;
                                }

                                list.Add(thisInfo);
                                // StartDownloadAction saves a setting keyed by the id when a
                                // download begins. Such entries stay in the list but are left out
                                // of the category counts, so a category with three entries, one
                                // already being downloaded, reports 2.
                                var hasSetting = App.RetrieveSettings(thisInfo.DicId.ToString());
                                if (hasSetting != null)
                                {
                                    continue;
                                }

                                // The first entry of a category adds the name and a count of 1
                                // together, so every name in tempCategoryList always has a key in
                                // tempDictionary.
                                if (tempCategoryList.IndexOf(thisInfo.Category) < 0)
                                {
                                    tempCategoryList.Add(thisInfo.Category);
                                    tempDictionary.Add(thisInfo.Category, 1);
                                }
                                else
                                {
                                    tempDictionary[thisInfo.Category]++;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                // Built after the loop, so categories appear in the order they were first seen,
                // each labelled through the localized count format.
                var dictCatecoryList =
                    tempCategoryList.Select(key => new DictCategoryItemModel()
                    {
                        CategoryName = key,
                        CategoryGroupItemCount =
                            string.Format(LocalizedStrings.DictCategoryListCountFormat, tempDictionary[key])
                    }).ToList();

                // The caller reads the results under these two keys.
                var dictionary = new Dictionary<string, object>
                {
                    {"dictmanage_categorylist", dictCatecoryList},
                    {"dictmanage_onlinelist", list}
                };
                doneDelegate(dictionary);
            }
            else
            {
                doneDelegate(null);
            }
        }

        /// <summary>
        /// 获取官方推荐单词本
        /// </summary>
        /// <param name="doneDelegate">回传结果</param>
        public static async void LoadReviewBookOnlineListAction(RequestDoneDelegate doneDelegate)
        {
            // The callback is always called with a list, which is empty when the request, the
            // parse or every entry fails.
            var apiFullPath = "http://api.dictservice.example/api/v2/recite/booklist?lang_id=3";
            var retobj = await QuavefenHttpApi.GetAsyncTask(new Uri(apiFullPath));
            var retList = new List<StudyWordGroup<QuaveFenInfo>>();
            JsonArray jsonArray;
            if (!string.IsNullOrEmpty(retobj))
            {
                if (JsonArray.TryParse(retobj, out jsonArray))
                {
                    if (jsonArray.Count > 0)
                    {
                        foreach (var value in jsonArray)
                        {
                            QuaveFenInfo thisInfo;
                            // An entry missing id, name, category or desc is skipped; the rest
                            // still get grouped.
                            try
                            {
                                var jo = value.GetObject();
                                thisInfo = new QuaveFenInfo
                                {
                                    DicId = (int)jo.GetNamedNumber("id"),
                                    Name = jo.GetNamedString("name"),
                                    Category = jo.GetNamedString("category"),
                                    Info = jo.GetNamedString("desc"),
                                };
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                            // Both branches create a group keyed by category when none exists, so
                            // groups keep the order in which their category first appeared and
                            // hold their entries in response order.
                            if (retList.Count == 0)
                            {
                                var newGroup = new StudyWordGroup<QuaveFenInfo>
                                {
                                    Key = thisInfo.Category,
                                };
                                newGroup.Add(thisInfo);
                                retList.Add(newGroup);
                            }
                            else
                            {
                                // Equals compares the keys as strings, so categories differing
                                // only in case form separate groups.
                                var existingGroup = retList.FirstOrDefault(group => Equals(group.Key, thisInfo.Category));
                                if (existingGroup != null)
                                {
                                    existingGroup.Add(thisInfo);
                                }
                                else
                                {
                                    var newGroup = new StudyWordGroup<QuaveFenInfo>
                                    {
                                        Key = thisInfo.Category
                                    };
                                    newGroup.Add(thisInfo);
                                    retList.Add(newGroup);
                                }
                            }
                        }
                    }
                }
            }
            doneDelegate(retList);
        }


        /// <summary>
        /// isLogin picks the sign-in endpoint or the new-account endpoint; both receive the
        /// URL-encoded name and password in the query string, so characters such as &amp; or + in a
        /// password reach the server intact.
        /// </summary>
        public static async void LoginOrRegAction(bool isLogin, string name, string pwd, RequestDoneDelegate doneDelegate)
        {
            try
            {
                var loginPath = isLogin ? "https://api.dictservice.example/api/v2/auth/authorize?username=" : "https://api.dictservice.example/api/v2/auth/newaccount?username=";
                var fullPath =
                    loginPath + WebUtility.UrlEncode(name) +
                    "&password=" + WebUtility.UrlEncode(pwd) + "&client=windows_phone&ver=1&productid=23&appid=" +
                    QuavefenSetting.WP_Product_Id;
                var uri = new Uri(fullPath);
                var ret = await QuavefenHttpApi.GetAsyncTask(uri);
                // No reply at all, including a non-success status or a timeout inside
                // GetAsyncTask, reports false.
                if (string.IsNullOrEmpty(ret))
                {
                    doneDelegate(false);
                    return;
                }
                try
                {
                    JsonValue jsonValue;
                    // Settings are written one by one, so if a field is missing, the values saved
                    // before it stay saved, and the inner catch logs the exception and reports
                    // false.
                    if (JsonValue.TryParse(ret, out jsonValue))
                    {
                        var json = jsonValue.GetObject();
                        App.SaveSettings("account", name);
                        App.SaveSettings("expirein", json.GetNamedNumber("expirein"));
                        App.SaveSettings("token", json.GetNamedString("token"));
                        App.SaveSettings("userid", json.GetNamedString("userid"));
                        doneDelegate(true);
                    }
                    else
                    {
                        doneDelegate(false);
                    }
                }
                catch (Exception ex)
                {
                    App.WpLog(ex);
                    doneDelegate(false);
                }
            }
            catch (Exception ex)
            {
                App.WpLog(ex);
                doneDelegate(false);
            }
        }


        /// <summary>
        /// 用OPENID和OPENTOKEN登陆欧路
        /// </summary>
        /// <param name="postContent"></param>
        /// <param name="doneDelegate">处理结果的回调</param>
        public static async void LoginWithOpenIdJson(IEnumerable<KeyValuePair<string, string>> postContent, RequestDoneDelegate doneDelegate)
        {
            // Sends the pairs as a form body with an Authorization header built for this same
            // address; passing false asks PostAsyncTask for the response body instead of a status
            // name.
            var ret = await QuavefenHttpApi.PostAsyncTask(
                new Uri("https://api.dictservice.example/api/v2/auth/LoginAccountWithOpenId"),
                postContent, null,
                App.ShareQuavefenLibs().GenerateAuthorizationHead("https://api.dictservice.example/api/v2/auth/LoginAccountWithOpenId"),
                UserAgent(),
                false);
            if (ret == null)
            {
                doneDelegate(false);
                return;
            }
            try
            {
                JsonValue jsonValue;
                if (JsonValue.TryParse(ret, out jsonValue))
                {
                    var json = jsonValue.GetObject();
                    // Unlike LoginOrRegAction, the stored account name comes from the response's
                    // username field, not from caller input.
                    App.SaveSettings("account", json.GetNamedString("username"));
                    App.SaveSettings("expirein", json.GetNamedNumber("expirein"));
                    App.SaveSettings("token", json.GetNamedString("token"));
                    App.SaveSettings("userid", json.GetNamedString("userid"));
                    doneDelegate(true);
                }
                else
                {
                    doneDelegate(false);
                }
            }
            catch (Exception ex)
            {
                App.WpLog(ex);
                doneDelegate(false);
            }
        }

        /// <summary>
        /// 发送建议
        /// </summary>
        /// <param name="email">联系人邮箱</param>
        /// <param name="content">发送内容</param>
        /// <param name="doneDelegate">处理结果的回调</param>

        public static async void SendSuggestAction(string email, string content, RequestDoneDelegate doneDelegate)
        {
            try
            {
                // The same address is kept twice: as a Uri for the request and as a string for
                // building the Authorization header.
                var url = new Uri("http://api.dictservice.example/api/v2/appsupport/sendsuggestion");
                const string suggestPath = "http://api.dictservice.example/api/v2/appsupport/sendsuggestion";
                var post = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("email", email),
                        new KeyValuePair<string, string>("qtype", "改进建议"),
                        new KeyValuePair<string, string>("q", content),
                        new KeyValuePair<string, string>("product", QuavefenSetting.WP_Product_Id+GetApplicationVersion())
                    };
                // An empty user agent makes PostAsyncTask skip the User-Agent header.
                const string userAgent = "";
                var ret =
                    await
                        QuavefenHttpApi.PostAsyncTask(url, post, null,
                            App.ShareQuavefenLibs().GenerateAuthorizationHead(suggestPath), userAgent, true);

                // With onlyReturnStatusCode set, the reply is the status name, so only a 200 gives
                // "OK"; another 2xx such as 201 returns "Created" and reports false, and failures
                // return null and also report false.
                doneDelegate(ret == "OK");
            }
            catch (Exception ex)
            {
                App.WpLog(ex);
                doneDelegate(false);
            }
        }

        /// <summary>
        /// Formats the package version as Major.Minor.Build.Revision, e.g. 6.2.0.0.
        /// </summary>
        public static string GetApplicationVersion()
        {
            var ver = Package.Current.Id.Version;
            return $"{ver.Major}.{ver.Minor}.{ver.Build}.{ver.Revision}";
        }

        /// <summary>
        /// 异步GetResponseString
        /// </summary>
        /// <param name="url">目标url</param>
        /// <returns>获取的数据</returns>
        public static async Task<string> GetAsyncTask(Uri url)
        {

            using HttpClient httpClient = new HttpClient();
            // A fresh client is created and disposed per call. A non-success status makes
            // EnsureSuccessStatusCode throw, and that, like a timeout or a network error, ends up
            // returning null.
            httpClient.Timeout = TimeSpan.FromSeconds(HttpTimeOut);//超时统一设定
            try
            {
                var response = await httpClient.GetAsync(url);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// POST数据并获得返回值
        /// </summary>
        /// <param name="url"></param>
        /// <param name="headPairs">POST数据</param>
        /// <param name="acceptValue"></param>
        /// <param name="auth"></param>
        /// <param name="userAgent"></param>
        /// <param name="onlyReturnStatusCode">设置返回值是否仅仅是http的状态码</param>
        /// <returns>请求返回的数据字符串</returns>
        private static async Task<string> PostAsyncTask(Uri url, IEnumerable<KeyValuePair<string, string>> headPairs, string acceptValue, string auth, string userAgent, bool onlyReturnStatusCode)
        {
            // Gzip responses are decompressed before the body is read.
            var handler = new HttpClientHandler();
            handler.AutomaticDecompression = DecompressionMethods.GZip;
            using HttpClient httpClient = new HttpClient(handler);
            // The Accept and ContentType headers are added only when an accept value is given;
            // every caller in this class passes null.
            if (!string.IsNullOrEmpty(acceptValue))
            {
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(acceptValue));
                httpClient.DefaultRequestHeaders.Add("ContentType", "application/json; charset=utf-8");
            }
            if (!string.IsNullOrEmpty(auth))
                httpClient.DefaultRequestHeaders.Add("Authorization", auth);
            if (!string.IsNullOrEmpty(userAgent))
                httpClient.DefaultRequestHeaders.Add("User-Agent", userAgent);

            try
            {
                // The pairs become an application/x-www-form-urlencoded body.
                var response = await httpClient.PostAsync(url, new FormUrlEncodedContent(headPairs));
                App.WpLog("StatusCode: " + response.StatusCode);
                response.EnsureSuccessStatusCode();
                // Returns the enum name of the status, e.g. "OK" for 200.
                if (onlyReturnStatusCode)
                    return response.StatusCode.ToString();
                // Always true here, because EnsureSuccessStatusCode has already thrown for any
                // other status.
                if (response.IsSuccessStatusCode)
                {
                    string result = "";
                    using (var streamToReadFrom = await response.Content.ReadAsStreamAsync())
                    {
                        using (var objStreamReader = new System.IO.StreamReader(streamToReadFrom))
                        {
                            // ReadLine drops line breaks, so the lines are joined with nothing
                            // between them: a body of "a\nb" returns "ab".
                            while (!objStreamReader.EndOfStream)
                            {
                                result += objStreamReader.ReadLine();
                            }
                        }
                    }
                    return result;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Builds a string of segments each closed by "%2f" (an encoded slash): a fixed name, the
        /// assembly file version and the hardware id.
        /// </summary>
        private static string UserAgent()
        {
            var asm = typeof(App).GetTypeInfo().Assembly;
            var assemblyVersion = GetAssemblyVersion(asm);
            return $@"%2f{"talnovia_quavefen_en_wp"}%2f{assemblyVersion}%2f{GetHardwareId()}%2f";
        }

        /// <summary>
        /// Returns an empty string when the assembly carries no file version attribute.
        /// </summary>
        private static string GetAssemblyVersion(System.Reflection.Assembly asm)
        {
            var attribute = asm.GetCustomAttribute<System.Reflection.AssemblyFileVersionAttribute>();
            return attribute != null ? attribute.Version : "";
        }

        /// <summary>
        /// Reads the package-specific hardware token into a byte array and renders it as
        /// dash-separated hex, e.g. bytes 0x0A 0xFF give "0A-FF".
        /// </summary>
        public static string GetHardwareId()
        {
            var token = HardwareIdentification.GetPackageSpecificToken(null);
            var hardwareId = token.Id;
            var dataReader = DataReader.FromBuffer(hardwareId);

            var bytes = new byte[hardwareId.Length];
            dataReader.ReadBytes(bytes);
            return BitConverter.ToString(bytes);
        }

        /// <summary>
        /// Shared by every download method. HandleDownloadAsync adds an operation and removes it
        /// when it ends, the remove methods take it out, DiscoverActiveDownloadsAsync clears the
        /// list, and the pause and resume methods walk it.
        /// </summary>
        public static readonly List<DownloadOperation> ActiveDownloads = new List<DownloadOperation>();

        /// <summary>
        /// The result type depends on the caller: a dictionary or null for the online list, a
        /// grouped list for books, and a bool for login and suggestion calls.
        /// </summary>
        public delegate void RequestDoneDelegate(object resultObject);

        /// <summary>
        /// 开始下载
        /// </summary>
        public static async void StartDownloadAction(QuaveFenInfo quaveFenInfo, CancellationTokenSource cts, Progress<DownloadOperation> progressCallback)
        {
            // The file is named by dictionary id, e.g. id 42 gives "42.eudb" in local storage, and
            // ReplaceExisting overwrites any earlier file with that name.
            var destFileName = quaveFenInfo.DicId + ".eudb";
            var url = new Uri(quaveFenInfo.DicPath);
            StorageFile destFile = null;
            try
            {
                var downloader = new BackgroundDownloader();
                // 1. 创建目标文件
                try
                {
                    destFile = await ApplicationData.Current.LocalFolder.CreateFileAsync(destFileName, CreationCollisionOption.ReplaceExisting);
                }
                catch (Exception)
                {

                }
                // If the file cannot be created, the method returns without adding a list item or
                // saving a setting.
                if (destFile == null)
                {
                    App.WpLog("Create File Fail");
                    return;
                }
                // 2. 创建下载操作
                var download = downloader.CreateDownload(url, destFile);
                //绑定一些运行需要进行的操作
                var item = new DownloadItem()
                {
                    DownloadFileName = quaveFenInfo.Name,
                    operation = download
                };
                // The list item and the id-to-name setting are stored before the transfer starts.
                // This lets DiscoverActiveDownloadsAsync recover the display name later and lets
                // GetOnlineListAction leave this id out of its category counts.
                App.ViewModel.downloadDictList.Add(item);
                App.SaveSettings(quaveFenInfo.DicId.ToString(), quaveFenInfo.Name);
                // 3. 开始下载
                await HandleDownloadAsync(download, true, cts, progressCallback);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 恢复所有的下载
        /// </summary>
        public static void ResumeAllDownloadTask()
        {
            // Only operations paused by the app are resumed; any other status is logged and left
            // as it is.
            try
            {
                foreach (var download in ActiveDownloads)
                {
                    if (download.Progress.Status == BackgroundTransferStatus.PausedByApplication)
                    {
                        download.Resume();
                    }
                    else
                    {
                        App.WpLog($@"Skipped: {download.Guid}, Status: {download.Progress.Status}");

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 暂停所有任务
        /// </summary>
        private static void PauseAllDownloadTask()
        {
            // Pauses running operations and logs every other one with its status.
            App.WpLog("Downloads: " + ActiveDownloads.Count);
            foreach (var download in ActiveDownloads)
            {
                if (download.Progress.Status == BackgroundTransferStatus.Running)
                {
                    download.Pause();
                    App.WpLog("Paused: " + download.Guid);
                }
                else
                {
                    App.WpLog($@"Skipped: {download.Guid}, Status: {download.Progress.Status}");
                }
            }
        }

        /// <summary>
        /// Cancelling the attach operation stops the transfer. The setting key is the file name
        /// without extension, so "42.eudb" removes setting "42", the one StartDownloadAction saved.
        /// </summary>
        public static void RemoveDownloadTaskAction(DownloadOperation operation)
        {
            try
            {
                if (operation == null)
                    return;
                operation.AttachAsync().Cancel();
                operation.ResultFile.DeleteAsync();
                App.RemoveSetting(System.IO.Path.GetFileNameWithoutExtension(operation.ResultFile.Name));
                ActiveDownloads.Remove(operation);
                // Iterates over a copy, so removing items from the observable collection does not
                // break the enumeration.
                foreach (var item in App.ViewModel.downloadDictList.ToList())
                {
                    if (item.operation == operation)
                    {
                        App.ViewModel.downloadDictList.Remove(item);
                    }
                }
            }
            catch (Exception ex)
            {
                App.WpLog(ex);
            }
        }

        public static void RemoveDownloadTaskByName(string taskName)
        {
            // Matches by display name, so only the first item with that name is removed.
            var item = App.ViewModel.downloadDictList.FirstOrDefault(itemx => itemx.DownloadFileName == taskName);
            if (item == null)
                return;
            item.operation.AttachAsync().Cancel();
            item.operation.ResultFile.DeleteAsync();
            App.RemoveSetting(System.IO.Path.GetFileNameWithoutExtension(item.operation.ResultFile.Name));
            ActiveDownloads.Remove(item.operation);
            App.ViewModel.downloadDictList.Remove(item);
        }

        /// <summary>
        /// 处理下载
        /// </summary>
        /// <param name="download"></param>
        /// <param name="start"></param>
        /// <param name="cts"></param>
        /// <param name="progressCallback"></param>
        private static async Task HandleDownloadAsync(DownloadOperation download, bool start, CancellationTokenSource cts, Progress<DownloadOperation> progressCallback)
        {
            // start true begins a new transfer with StartAsync; false reattaches to an operation
            // that already exists in the background. Cancelling cts ends the wait with
            // TaskCanceledException, which is only logged. Other exceptions are rethrown unless
            // IsExceptionHandled recognises a web error. The finally block removes the operation
            // from ActiveDownloads in every case.
            try
            {
                if (download != null)
                {
                    // 保存到Downloads中以从前一个进度开始
                    ActiveDownloads.Add(download);

                    // 开始下载文件
                    if (start)
                    {
                        await download.StartAsync().AsTask(cts.Token, progressCallback);
                    }
                    else
                    {
                        // 附加完成后处理程序
                        await download.AttachAsync().AsTask(cts.Token, progressCallback);
                    }
                }
            }
            catch (TaskCanceledException)
            {
                App.WpLog("Canceled: " + download.Guid);
            }
            catch (Exception ex)
            {
                if (!IsExceptionHandled("Execution error", ex, download))
                {
                    throw;
                }
            }
            finally
            {
                ActiveDownloads.Remove(download);
            }
        }

        /// <summary>
        /// 发现并继续已有的后台下载
        /// </summary>
        public static async Task DiscoverActiveDownloadsAsync(CancellationTokenSource cts, Progress<DownloadOperation> progressCallback)
        {
            // Cleared first, so the list afterwards holds only the operations reattached by this
            // call.
            ActiveDownloads.Clear();
            IReadOnlyList<DownloadOperation> downloads = null;
            try
            {
                // If listing fails with a recognised web error, the method logs it and returns;
                // any other error is rethrown.
                downloads = await BackgroundDownloader.GetCurrentDownloadsAsync();
            }
            catch (Exception ex)
            {
                if (!IsExceptionHandled("Discovery error", ex))
                {
                    throw;
                }
                return;
            }
            App.WpLog("Loading background downloads: " + downloads.Count);
            if (downloads.Count > 0)
            {
                List<Task> tasks = new List<Task>();
                foreach (DownloadOperation download in downloads)
                {
                    App.WpLog($@"Discovered background download: {download.Guid}, Status: {download.Progress.Status}");
                    //添加到默认下载界面
                    if (App.ViewModel.downloadDictList.Count == 0)
                    {
                        var itemviewmode = new DownloadItem()
                        {
                            operation = download,
                            DownloadFileName = (string)App.RetrieveSettings(download.RequestedUri.ToString().Substring("http://api.dictservice.example/api/v2/dictlib/download?dict_id={0}".Length - 3))
                        };
                        if (App.ViewModel.downloadDictList != null)
                        {
                            App.ViewModel.downloadDictList.Add(itemviewmode);
                        }
                    }
                    else
                    {
                        if (App.ViewModel.downloadDictList.All(item => item.operation != download))
                        {
                            App.ViewModel.downloadDictList.Add(new DownloadItem()
                            {
                                operation = download,
                                DownloadFileName = (string)App.RetrieveSettings(download.RequestedUri.ToString().Substring("http://api.dictservice.example/api/v2/dictlib/download?dict_id={0}".Length - 3))
                            });
                        }
                    }
                    // Each operation is reattached concurrently, and the WhenAll below finishes
                    // only after every one of these transfers ends.
                    tasks.Add(HandleDownloadAsync(download, false, cts, progressCallback));
                }

                await Task.WhenAll(tasks);
            }
        }

        private static bool IsExceptionHandled(string title, Exception ex, DownloadOperation download = null)
        {
            // Maps the exception's HResult to a web error status. Unknown means the error is not a
            // transfer error, so false makes the caller rethrow, while any known status is logged,
            // with the operation's Guid when one is given.
            var error = BackgroundTransferError.GetStatus(ex.HResult);
            if (error == WebErrorStatus.Unknown)
            {
                return false;
            }
            if (download == null)
            {
                App.WpLog($@"Error: {title}: {error}");
            }
            else
            {
                App.WpLog($@"Error: {download.Guid} - {title}: {error}");
            }
            return true;
        }
    }
}
