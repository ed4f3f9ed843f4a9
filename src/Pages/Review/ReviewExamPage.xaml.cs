using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using Quavefen.Common;

namespace Quavefen.Pages.Review
{
    public sealed partial class ReviewExamPage
    {
        private readonly NavigationHelper _navigationHelper;

        public ReviewExamPage()
        {
            InitializeComponent();

            _navigationHelper = new NavigationHelper(this, false);
            ExamWebView.Source = new Uri("ms-appx-web:///Html/review/exam.html");
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            
        }

        /// <summary>
        /// Async void, so callers cannot await this or catch its exceptions.
        /// </summary>
        async void RunJsAction(string cmd)
        {
            try
            {
                // The script gets one string argument, itself a quoted JavaScript argument list,
                // so the card text may not contain an unescaped single quote.
                await ExamWebView.InvokeScriptAsync("init", new[] { 
                    "'n. m     1.〈英〉试验， 测试， 测验； 检验， 考验    2.〈动〉贝壳，介壳；甲壳  3.〈植〉种皮；外种皮    常见用法    test de dépistage测试检验  tes ...____test____oolprm____zkason____prxl',0,'0/10'"
                });
            }
            catch (Exception ex)
            {
                // A script failure is only logged, and the next recite card is still requested
                // below.
                App.WpLog(ex);
            }

            App.ShareQuavefenLibs().GetNextReciteCard();
        }

        private void ExamWebView_OnNavigationCompleted(WebView sender, WebViewNavigationCompletedEventArgs args)
        {
            RunJsAction("init");
        }
    }
}
