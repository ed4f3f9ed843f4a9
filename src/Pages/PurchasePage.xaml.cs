/*
 * Hosts a web view that loads a mobile payment page for the stored user id and catches the
 * navigation that carries the license result. When the web view starts to open a URL containing
 * payment/mobilelicense, that navigation is cancelled. The text after code= is Base64-decoded as
 * UTF-8 and passed to the static VerifyFinishDelegagte, and then the page goes back. The progress
 * ring turns on at each navigation start and off at each completion.
 */
using System;
using Quavefen.Common;
using Quavefen.Support.UI;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace Quavefen.Pages
{
    public sealed partial class PurchasePage : Page
    {
        private readonly NavigationHelper _navigationHelper;

        public PurchasePage()
        {
            this.InitializeComponent();
            _navigationHelper = new NavigationHelper(this, false);
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            var uid = (string)App.RetrieveSettings("userid");
            // Without a stored user id, a tip dialog is shown and the page navigates back.
            if (string.IsNullOrEmpty(uid))
            {
                await MessageBoxHelper.ShowAsync(
                    LocalizedStrings.GetText("Activate_No_UserAccount"),
                    LocalizedStrings.GetText("Alert_Tips"),
                    MessageBoxButton.OK);
                _navigationHelper.GoBack();
            }
            PurWebView.Source = new Uri(
                string.Format("https://www.dictshop.example/payment/mobile_dict?appkey={0}&userid={1}", "YOUR_APP_KEY", uid));
        }

        private async void PurWebView_OnNavigationStarting(WebView sender, WebViewNavigationStartingEventArgs args)
        {
            LoadingProcessProgressRing.IsActive = true;

            var uri = args.Uri.ToString();

            if (uri.Contains("payment/mobilelicense"))
            {
                // Cancelling keeps the web view from loading the license URL, so the result is
                // handled here instead.
                args.Cancel = true;
                // Ordinal search: the code is everything after the first code= up to the end of
                // the URI.
                int startIndex = uri.IndexOf("code=", StringComparison.Ordinal);
                // When code= is missing (-1) or sits at index 0, an unknown-registration toast is
                // shown instead.
                if (startIndex > 0)
                {
                    var base64 = uri.Substring(startIndex + 5);
                    IBuffer buffer = CryptographicBuffer.DecodeFromBase64String(base64);
                    string code = CryptographicBuffer.ConvertBinaryToString(BinaryStringEncoding.Utf8, buffer);
                    await VerifyFinishDelegagte.VerifyFinish(code, true);
                }
                else
                {
                    App.ShowTextToast(LocalizedStrings.RegUnknown, false);
                }
                // Runs in both branches, after verification has been awaited.
                _navigationHelper.GoBack();
            }
        }

        private void PurWebView_OnNavigationCompleted(WebView sender, WebViewNavigationCompletedEventArgs args)
        {
            LoadingProcessProgressRing.IsActive = false;
        }

        #region 缴费相关

        /// <summary>
        /// Static, so the value assigned before this page raises the license navigation is the one
        /// the handler calls.
        /// </summary>
        public static ZXingPage.IVerifyFinishDelegagte VerifyFinishDelegagte;

        #endregion
    }
}
