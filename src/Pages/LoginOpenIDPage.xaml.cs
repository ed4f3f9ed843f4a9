/*
 * Signs a user in through Weibo or QQ OAuth 2.0 inside a WebView, then logs in to the app's own
 * service with the resulting open ID. Navigation passes a dictionary whose "tag" picks the
 * provider, and the page loads that provider's authorize URL with a fresh random state stored in a
 * static field. Each WebView navigation is checked, and a redirect that matches the provider's
 * redirect host and echoes the state yields the authorization code. That code is exchanged for an
 * access token and user id, which go to LoginAction. LoginAction reports the outcome on the UI
 * thread, fires the static finish handler and navigates back.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Security.Cryptography;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Quavefen.Common;
using Quavefen.QuavefenApi;
using Quavefen.Support;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Navigation;
namespace Quavefen.Pages
{
    public sealed partial class LoginOpenIDPage : Page
    {
        private readonly NavigationHelper _navigationHelper;

        /// <summary>
        /// Provider tag taken from the navigation parameter. It is static, so every instance of the
        /// page shares it, and IsRedirectUri and the navigation handlers read it to choose the QQ
        /// or Weibo path.
        /// </summary>
        private static string _target;

        /// <summary>
        /// Value sent with the authorize request and checked on the redirect. It is set before each
        /// authorize navigation and cleared to null once a code is accepted, so later redirects
        /// carrying the same state are not handled again.
        /// </summary>
        private static string _state;

        /// <summary>
        /// Invoked with true after a successful server login and before the page navigates back; it
        /// is skipped when null.
        /// </summary>
        public static App.LoginCallbackEventHandler LoginOpenIDFinishEventHandler;


        public LoginOpenIDPage()
        {
            this.InitializeComponent();
            this._navigationHelper = new NavigationHelper(this, false);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Without a parameter the page stays blank and no authorize request starts.
            if (e.Parameter == null) return;

            // The work waits 500 ms and then moves back onto the UI dispatcher, because it sets
            // the title text and the WebView source, which belong to the UI thread.
            var task = new Task(async () =>
            {
                await Task.Delay(500);
                await Dispatcher.RunAsync(
                    CoreDispatcherPriority.Normal,
                    () =>
                    {
                        var parms = (Dictionary<string, Object>)e.Parameter;

                        _target = (string)parms["tag"];
                        // Only the exact tag "sina" selects Weibo; every other tag takes the QQ
                        // branch.
                        if (Equals(_target, "sina"))
                        {
                            StartAuthorize_Weibo();
                        }
                        else //qq
                        {
                            StartAuthorize_Tencent();
                        }
                    });
            });
            task.Start();
        }


        private void StartAuthorize_Weibo()
        {
            PageTitleTextBlock.Text = LocalizedStrings.MainLoginSinaLabel;
            _state = NewState();
            // Builds the authorization-code request; the state appended last is the value checked
            // again in AuthWebView_OnNavigationStarting.
            var authUri = string.Format(
                "{0}?client_id={1}&response_type={2}&redirect_uri={3}&display={4}&scope={5}&state={6}",
                "https://api.weibo.com/oauth2/authorize",
                QuavefenConstants.OAUTH_WEIBO_AppKey,
                "code",
                QuavefenConstants.OAUTH_WEIBO_RedirectUri,
                "mobile",
                "follow_app_official_microblog",
                _state);
            AuthWebView.Source = new Uri(authUri, UriKind.Absolute);
        }

        private void StartAuthorize_Tencent()
        {
            PageTitleTextBlock.Text = LocalizedStrings.MainLoginQQLabel;
            _state = NewState();
            // This redirect URI must match the one IsRedirectUri and the token request use, since
            // the code is recognised only on that host.
            string authorize = string.Format(
                "https://graph.qq.com/oauth2.0/authorize?response_type=code&client_id={0}&redirect_uri=http://www.dict-site.example&scope=get_user_info&display=mobile&state={1}",
                QuavefenConstants.OAUTH_QQ_AppKey, _state);
            AuthWebView.Source = new Uri(authorize, UriKind.RelativeOrAbsolute);
        }

        private static string NewState()
        {
            // 16 random bytes encoded as hex give a 32-character string.
            return CryptographicBuffer.EncodeToHexString(CryptographicBuffer.GenerateRandom(16));
        }

        private static bool IsRedirectUri(Uri uri)
        {
            var redirect = _target == "qq"
                ? new Uri("http://www.dict-site.example")
                : new Uri(QuavefenConstants.OAUTH_WEIBO_RedirectUri, UriKind.Absolute);
            return uri.IsAbsoluteUri
                && string.Equals(uri.Scheme, redirect.Scheme, StringComparison.OrdinalIgnoreCase)
                && string.Equals(uri.Host, redirect.Host, StringComparison.OrdinalIgnoreCase)
                && uri.Port == redirect.Port;
        }

        private static string GetQueryValue(Uri uri, string name)
        {
            // A URI with no query has no values, and a missing name also gives null; with
            // duplicate names the first entry wins.
            if (string.IsNullOrEmpty(uri.Query)) return null;
            foreach (var entry in new WwwFormUrlDecoder(uri.Query))
            {
                if (entry.Name == name) return entry.Value;
            }
            return null;
        }

        
        private void AuthWebView_OnNavigationStarting(WebView sender, WebViewNavigationStartingEventArgs e)
        {
            ProgressBar.Visibility = Visibility.Visible;

            var bUri = e.Uri;

            string code = null;
            // A code is taken only from a redirect-host URI whose state parameter equals the
            // stored state exactly. A null stored state means no request is pending, so nothing
            // matches.
            if (bUri != null && _state != null && IsRedirectUri(bUri)
                && string.Equals(GetQueryValue(bUri, "state"), _state, StringComparison.Ordinal))
            {
                code = GetQueryValue(bUri, "code");
            }

            if (code != null)
            {
                // Clearing the state before the exchange starts makes the code usable only once
                // for this page.
                _state = null;

                if (_target == "qq")
                {
                    RequestAccessTokenWithAuthorizeCode_Tencent(code);
                }
                else
                {
                    RequestAccessTokenWithAuthorizeCode_Weibo(code);
                }
                ProgressBar.Visibility = Visibility.Collapsed;
                // Cancelling keeps the WebView from loading the redirect page itself. Navigations
                // without a code go ahead and hide the bar in OnNavigationCompleted.
                e.Cancel = true;
            }
        }


        /// <summary>
        /// Hides the bar shown in OnNavigationStarting once any page load finishes.
        /// </summary>
        private void AuthWebView_OnNavigationCompleted(WebView sender, WebViewNavigationCompletedEventArgs args)
        {
            ProgressBar.Visibility = Visibility.Collapsed;
        }

        private async void RequestAccessTokenWithAuthorizeCode_Weibo(string code)
        {
            const string uri = "https://api.weibo.com/oauth2/access_token";

            HttpClientHandler handler = new HttpClientHandler {AutomaticDecompression = DecompressionMethods.GZip};
            using var httpClient = new HttpClient(handler);
            httpClient.DefaultRequestHeaders.Add("ContentType", "application/x-www-form-urlencoded");

            //http://open.weibo.com/wiki/OAuth2/access_token
            var postQueryUris = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("code", code),
                new KeyValuePair<string, string>("client_id", QuavefenConstants.OAUTH_WEIBO_AppKey),
                new KeyValuePair<string, string>("scope", "follow_app_official_microblog"),
                new KeyValuePair<string, string>("client_secret", QuavefenConstants.OAUTH_WEIBO_AppSecret),
                new KeyValuePair<string, string>("redirect_uri", QuavefenConstants.OAUTH_WEIBO_RedirectUri)
            };
            try
            {
                // Posts the code, app credentials and redirect URI as a form body to exchange them
                // for a token.
                using var response = await httpClient.PostAsync(uri, new FormUrlEncodedContent(postQueryUris));
            
                App.WpLog("StatusCode: " + response.StatusCode);

                // Throws on a non-success status, so the IsSuccessStatusCode check that follows is
                // always true once reached; the failure is shown as a failed login.
                response.EnsureSuccessStatusCode();
                if (response.IsSuccessStatusCode)
                {
                    string body = "";
                    // Lines are joined without separators, which leaves the JSON meaning unchanged
                    // because raw line breaks can only appear there as whitespace.
                    using (Stream d = await response.Content.ReadAsStreamAsync())
                    using (StreamReader sr = new StreamReader(d))
                    {
                        while (!sr.EndOfStream)
                        {
                            body += sr.ReadLine();
                        }
                    }

                    // A reply lacking access_token or uid throws on the lookups below, and the
                    // catch turns that into the login-failed toast.
                    var bodyValues = JsonConvert.DeserializeObject<Dictionary<string, string>>(body);

                    var queryUris = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("openid_accesstoken", bodyValues["access_token"]),
                        new KeyValuePair<string, string>("openid_type", "weibo"),
                        new KeyValuePair<string, string>("openid", bodyValues["uid"])
                    };
                    // Sends the token, type and uid in the same shape the QQ path builds, so
                    // LoginAction handles both providers alike.
                    LoginAction(queryUris);
                }
            }
            catch (Exception ex)
            {
                App.WpLog(ex);
                App.ShowTextToast(LocalizedStrings.ToastLoginFail, false);
            }
        }

        private async void RequestAccessTokenWithAuthorizeCode_Tencent(string code)
        {
            const string uri = "https://graph.qq.com/oauth2.0/token?grant_type=authorization_code&client_id={0}&client_secret={1}&code={2}&state=quavefen&redirect_uri=http://www.dict-site.example";
            var tokenUri = string.Format(uri,
                QuavefenConstants.OAUTH_QQ_AppKey, QuavefenConstants.OAUTH_QQ_AppSecret, code);
            // Unlike the Weibo path, each failed step in this method returns without showing a
            // toast.
            var tokenStr = await QuavefenHttpApi.GetAsyncTask(new Uri(tokenUri));
            //成功返回：
            //access_token=FE04********************CCE2&expires_in=7776000&refresh_token=88E4************************BE14
            App.WpLog(tokenStr == null ? "Token response: null" : "Token response received");
            if (tokenStr == null)
            {
                return;
            }

            int index = tokenStr.IndexOf("access_token=", StringComparison.Ordinal);
            if (index == -1)
            {
                return;
            }

            // 13 is the length of "access_token=", and the token is taken as the next 32
            // characters; Substring throws if fewer than 32 characters follow.
            string accessToken = tokenStr.Substring(index + 13, 32);
            var openidUri = string.Format("https://graph.qq.com/oauth2.0/me?access_token={0}", accessToken);
            // The me endpoint returns the open ID for the token, and the reply is searched below
            // as raw text rather than parsed as JSON.
            var jsonRs = await QuavefenHttpApi.GetAsyncTask(new Uri(openidUri));
            if (jsonRs == null)
            {
                return;
            }
            int openidInex = jsonRs.IndexOf("openid\":\"", StringComparison.Ordinal);
            // A reply without the openid marker, such as an error body, ends the flow as above.
            if (openidInex == -1)
            {
                return;
            }
            // The 9 added to the index is the length of openid":" and the openid is read as
            // exactly 32 characters.
            string openid = jsonRs.Substring(openidInex + 9, 32);
            var queryUris = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("openid_accesstoken", accessToken),
                new KeyValuePair<string, string>("openid_type", "qq"),
                new KeyValuePair<string, string>("openid", openid)
            };
            LoginAction(queryUris);
        }

        private void LoginAction(IEnumerable<KeyValuePair<string, string>> aPairs)
        {
            ProgressBar.Visibility = Visibility.Visible;
            // The login result arrives as an object and is cast to bool. The callback moves back
            // to the dispatcher because it updates the progress bar, shows toasts and navigates.
            QuavefenHttpApi.RequestDoneDelegate loginCallback = async loginResult =>
            {
                await Dispatcher.RunAsync(
                        CoreDispatcherPriority.Normal,
                        () =>
                        {
                            ProgressBar.Visibility = Visibility.Collapsed;
                            if ((bool)loginResult)
                            {
                                App.ShowTextToast(LocalizedStrings.ToastLoginSuccess, false);
                                if (LoginOpenIDFinishEventHandler != null)
                                {
                                    LoginOpenIDFinishEventHandler(true);
                                }
                                this._navigationHelper.GoBack();
                            }
                            else
                            {
                                App.ShowTextToast(LocalizedStrings.ToastLoginFail, false);
                            }

                        });
            };

            // The pairs become the open-ID login request, and its result reaches only
            // loginCallback.
            QuavefenHttpApi.LoginWithOpenIdJson(aPairs, loginCallback);
        }
    }
}
