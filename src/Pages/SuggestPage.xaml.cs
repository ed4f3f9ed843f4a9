/*
 * Collects an email address and suggestion text, checks them, and sends them through
 * QuavefenHttpApi.SendSuggestAction. The done button validates in order (empty address, address
 * format, empty content), showing a toast tip and stopping at the first failure. While a send is
 * in flight, _isSending makes further taps return at once; the asynchronous callback clears it and
 * updates the UI through the page dispatcher. A successful send stores the address under
 * sug_last_email, which OnNavigatedTo reads back to prefill the mail box, and then navigates back.
 */
using System;
using System.Text.RegularExpressions;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Quavefen.Common;
using Quavefen.QuavefenApi;
using Quavefen.Support.UI;

namespace Quavefen.Pages
{
    public sealed partial class SuggestPage : Page
    {
        private readonly NavigationHelper _navigationHelper;
        /// <summary>
        /// Set just before the request and cleared first thing in its callback, whether or not the
        /// send succeeded.
        /// </summary>
        private bool _isSending = false;
        /// <summary>
        /// Snapshots of the text boxes taken at tap time, so the callback saves the address that
        /// was sent even if the box is edited meanwhile.
        /// </summary>
        private string _mailAddr;
        private string _content;

        public SuggestPage()
        {
            InitializeComponent();
            _navigationHelper = new NavigationHelper(this, false);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Falls back to an empty box when no address has been saved yet.
            MailBox.Text = App.RetrieveSettings("sug_last_email") == null ?
                string.Empty : App.RetrieveSettings("sug_last_email").ToString();
        }

        private void DoneAppBarButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_isSending)
            {
                return;
            }
            _mailAddr = MailBox.Text;
            _content = ContentBox.Text;
            // Whitespace-only input counts as empty, but the untrimmed text is what gets validated
            // and sent.
            if (_mailAddr.Trim().Length == 0)
            {
                MessageBoxHelper.ShowToastTips(LocalizedStrings.GetText("Suggest_Mail_Empty_Error"));
                return;
            }
            if (!IsValidEmail(_mailAddr))
            {
                MessageBoxHelper.ShowToastTips(LocalizedStrings.GetText("Suggest_Mail_Error"));
                return;
            }
            if (_content.Trim().Length == 0)
            {
                MessageBoxHelper.ShowToastTips(LocalizedStrings.GetText("Suggest_Content_Empty_Error"));
                return;
            }
            _isSending = true;
            sugSendProgressBar.IsIndeterminate = true;
            sugSendProgressBar.Visibility = Visibility.Visible;
            // Control and toast updates inside the callback go through Dispatcher.RunAsync; the
            // result is cast to bool, so a non-bool result would throw.
            QuavefenHttpApi.RequestDoneDelegate callback = async result =>
            {
                _isSending = false;
                if ((bool)result)
                {
                    await 
                        Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                            () =>
                            {
                                App.SaveSettings("sug_last_email", _mailAddr);
                                App.ShowTextToast(LocalizedStrings.GetText("Suggest_Send_OK"), false);
                                sugSendProgressBar.Visibility = Visibility.Collapsed;
                                _navigationHelper.GoBack();
                            });
                }
                else
                {
                    await
                        Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                            () =>
                            {
                                // On failure the page stays open with its text intact, and
                                // _isSending is already cleared, so the user can tap again to
                                // retry.
                                App.ShowTextToast(LocalizedStrings.GetText("Suggest_Send_Error"), false);
                                sugSendProgressBar.Visibility = Visibility.Collapsed;
                            });
                }
            };
            QuavefenHttpApi.SendSuggestAction(_mailAddr, _content, callback);
        }

        private static bool IsValidEmail(string Email)
        {
            return Regex.IsMatch(Email, @"^\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
        }

        private void CancelAppBarButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Leaves without sending and without saving the address.
            _navigationHelper.GoBack();
        }
    }
}
