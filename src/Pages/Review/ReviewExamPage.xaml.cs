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
                // The card is the recite word's short explanation and the word; none when there is
                // no word to recite.
                var word = App.ShareQuavefenLibs().GetNextReciteCard();
                var card = word == null ? "" : App.ShareQuavefenLibs().GetDicCompactExplain(word) + "____" + word.Word;
                // The script gets one string argument, itself a quoted JavaScript argument list,
                // so the card's backslashes and single quotes are escaped.
                await ExamWebView.InvokeScriptAsync("init", new[] { 
                    "'" + card.Replace("\\", "\\\\").Replace("'", "\\'") + "',0,'0/10'"
                });
            }
            catch (Exception ex)
            {
                // A script failure is only logged.
                App.WpLog(ex);
            }
        }

        private void ExamWebView_OnNavigationCompleted(WebView sender, WebViewNavigationCompletedEventArgs args)
        {
            RunJsAction("init");
        }
    }
}
