/*
 * Static helpers that create the app's root navigation frames and push pages from an existing
 * page. Activation and startup each build a new Frame, navigate it to a start page and throw if
 * that navigation fails; the activation frame is returned to the caller, while the main-page frame
 * becomes the window content. The push methods hand a target page type and intent data to
 * App.StartPageAction. The word-detail path first checks the settings' expiry and may send the
 * user to the settings page instead.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Quavefen.Pages;
using Quavefen.Pages.DictManage;
using Quavefen.Support;
using Quavefen.Support.UI;

namespace Quavefen.PrivateRes
{
    public static class PhoneAppUtils
    {
        /// <summary>
        /// 响应系统进程退出时，重新启动程序，显示剪切板处理页面
        /// </summary>
        public static Frame OnActivatedAction(Dictionary<string, object> itemIntent)
        {
            var rootFrame = new Frame();
            // The static flag is set before navigating, so it is already in place when the
            // navigation to WordDetailPage takes place.
            WordDetailPage.UseSystemBack = true;
            if (!rootFrame.Navigate(typeof(WordDetailPage), itemIntent))
            {
                throw new Exception("Failed to create initial page");
            }
            return rootFrame;
        }
        
        public static void RegisterMainPage()
        {
            Frame rootFrame = new Frame();
            if (!rootFrame.Navigate(typeof(MainPage)))
            {
                throw new Exception("Failed to create initial page");
            }
            // Reached only after navigation succeeded; on failure the exception leaves the current
            // window content untouched.
            Window.Current.Content = rootFrame;
        }

        /// <summary>
        /// 启动设置页面
        /// </summary>
        public static bool StartPushSettingPageAction(Page sourcePage, Object intentData)
        {
            return App.StartPageAction(sourcePage, typeof(SettingPage), intentData);
        }

        /// <summary>
        /// 启动词典管理界面
        /// </summary>
        public static bool StartPushDictManagePageAction(Page sourcePage, Object intentData)
        {
            return App.StartPageAction(sourcePage, typeof(DictManagePage), intentData);
        }

        /// <summary>
        /// 启动在线词典信息界面
        /// </summary>
        public static bool StartPushDictInfoDetailPageAction(Page sourcePage, Object intentData)
        {
            return App.StartPageAction(sourcePage, typeof(DictInfoDetailPage), intentData);
        }

        /// <summary>
        /// 启动查词详细界面
        /// </summary>
        public static async Task<bool> StartPushWordExpDetailPageAction(Page sourcePage, Object intentData)
        {
            if (App.AppSettings.IsExpired())
            {
                var msg = await MessageBoxHelper.ShowTipsAsync(LocalizedStrings.GetText("Reg_Expired"));

                // Only an OK result leads on to the settings page; any other result returns false
                // without navigating.
                if (msg == MessageBoxResult.OK)
                {
                    // In this branch the caller's intentData is dropped and replaced by an intent
                    // that names the purchase setting action.
                    return StartPushSettingPageAction(sourcePage, new Dictionary<string, object>()
                    {
                        {
                            "setting_intent_type",
                            QuavefenConstants.IntentType.SettingPagePurAction
                        }
                    });
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return App.StartPageAction(sourcePage, typeof(WordDetailPage), intentData);
            }
        }

        /// <summary>
        /// 启动学习列表编辑页面
        /// </summary>
        public static bool StartPushStudyCategoryPageAction(Page sourcePage, Object intentData, IAddStudyCategoryItemDoneCallback delegagte)
        {
            // A static property holds the callback, so a later call replaces the one stored by an
            // earlier call.
            StudyCategoryEditorPage.AddStudyCategoryDelegate = delegagte;
            return App.StartPageAction(sourcePage, typeof(StudyCategoryEditorPage), intentData);
        }
    }
}
