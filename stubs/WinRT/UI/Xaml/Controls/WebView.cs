// Part of the plain stand-in of the Windows Runtime: WebView without a renderer (Windows.UI.Xaml.Controls).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Core;
using Windows.Web;

namespace Windows.UI.Xaml.Controls
{
    public delegate void NotifyEventHandler(object sender, NotifyEventArgs e);

    public sealed class NotifyEventArgs
    {
        internal NotifyEventArgs(string value, Uri callingUri)
        {
            Value = value;
            CallingUri = callingUri;
        }

        public string Value { get; }
        public Uri CallingUri { get; }
    }

    public sealed class WebViewNavigationStartingEventArgs
    {
        internal WebViewNavigationStartingEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; }
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Empty in this stub, unlike the Windows Runtime class, which carries the page's Uri,
    /// IsSuccess and WebErrorStatus, so handlers here cannot tell a failed load from a good one.
    /// </summary>
    public sealed class WebViewNavigationCompletedEventArgs
    {
    }

    // Fetches what it is asked to show (http(s), one NavigationStarting per redirect hop; ms-appx-web; local streams through
    // the resolver) and keeps its text for the host's screen. Scripts are not run: InvokeScriptAsync records the call, answers "".
    public sealed class WebView : FrameworkElement
    {
        private static readonly HttpClient s_http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        private IUriToStreamResolver _resolver;
        private int _navigation;

        internal HostScreen.WebPage Page { get; private set; } = new HostScreen.WebPage(null, "", true);

        public Uri Source
        {
            get => Page.Uri;
            set => Navigate(value);
        }

        public event TypedEventHandler<WebView, WebViewNavigationStartingEventArgs> NavigationStarting;
        public event TypedEventHandler<WebView, WebViewNavigationCompletedEventArgs> NavigationCompleted;
        public event NotifyEventHandler ScriptNotify;

        /// <summary>
        /// Internal in this stub, unlike the Windows Runtime WebView, where Navigate(Uri) is
        /// public.
        /// </summary>
        internal void Navigate(Uri source)
        {
            var id = ++_navigation;
            CoreDispatcher.Main.Post(() => Run(id, source ?? throw new ArgumentNullException(nameof(source))));
        }

        public void NavigateToLocalStreamUri(Uri source, IUriToStreamResolver streamResolver)
        {
            _resolver = streamResolver;
            Navigate(source);
        }

        public Uri BuildLocalStreamUri(string contentIdentifier, string relativePath) =>
            new Uri("ms-local-stream://app_" + string.Concat(Encoding.UTF8.GetBytes(contentIdentifier).Select(b => b.ToString("x2"))) + "/" + relativePath.Replace('\\', '/').TrimStart('/'));

        public IAsyncOperation<string> InvokeScriptAsync(string scriptName, IEnumerable<string> arguments)
        {
            Page.ScriptCalls.Add(scriptName + "(" + string.Join(", ", (arguments ?? new string[0]).Select(a => "\"" + a + "\"")) + ")");
            return Task.FromResult("").AsAsyncOperation();
        }

        // The page's script calling window.external.notify(value).
        internal void RaiseScriptNotify(string value) => ScriptNotify?.Invoke(this, new NotifyEventArgs(value, Source));

        private bool Starting(int id, Uri uri)
        {
            if (id != _navigation) return false;
            var args = new WebViewNavigationStartingEventArgs(uri);
            NavigationStarting?.Invoke(this, args);
            return !args.Cancel && id == _navigation;
        }

        private async void Run(int id, Uri uri)
        {
            if (!Starting(id, uri)) return;
            string text;
            var ok = true;
            try
            {
                if (uri.Scheme == "ms-local-stream")
                {
                    using var reader = new StreamReader((await _resolver.UriToStreamAsync(uri)).AsStreamForRead(), Encoding.UTF8);
                    text = await reader.ReadToEndAsync();
                }
                else if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    var response = await s_http.GetAsync(uri);
                    for (var hop = 0; (int)response.StatusCode / 100 == 3 && response.Headers.Location != null && hop < 20; hop++)
                    {
                        uri = new Uri(uri, response.Headers.Location);
                        response.Dispose();
                        if (!Starting(id, uri)) return;
                        response = await s_http.GetAsync(uri);
                    }
                    using (response)
                    {
                        text = await response.Content.ReadAsStringAsync();
                        ok = response.IsSuccessStatusCode;
                    }
                }
                else if (uri.Scheme == "ms-appx-web" || uri.Scheme == "ms-appx")
                {
                    text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/')));
                }
                else throw new NotSupportedException("Cannot show " + uri);
            }
            catch (Exception e)
            {
                // The failure's message becomes the page text and ok becomes false;
                // NavigationCompleted gets no status to report it.
                text = e.Message;
                ok = false;
            }
            if (id != _navigation) return;
            Page = new HostScreen.WebPage(uri, text, ok);
            NavigationCompleted?.Invoke(this, new WebViewNavigationCompletedEventArgs());
        }
    }
}
