/*
 * Value converters and helpers for a dictionary user interface. Two converters and
 * GetWordExpFormat turn a dictionary index entry into the short text shown beside a word in a
 * list, using the same precedence: a non-negative RecordType, then the suggestion tag, then the
 * not-found tag, else a compact explanation from the shared library. Other converters map booleans
 * to Visibility and dictionary info to a border brush, falling back to ApplicationStyleColor,
 * which reads App.AppSettings. A URI resolver serves files from application data to a web view,
 * and the static helper adds formatting, file and validation utilities.
 */
using System;

using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.UI.Xaml;
using libdict;

namespace Quavefen.Support.UI
{
    using System.Runtime.InteropServices.WindowsRuntime;
    using System.Threading.Tasks;
    using Windows.Storage;
    using Windows.UI;
    using Windows.UI.Popups;
    using Windows.UI.ViewManagement;
    using Windows.UI.Xaml.Controls.Primitives;
    using Windows.UI.Xaml.Input;
    using Windows.UI.Xaml.Media.Imaging;


   
    /// <summary>
    /// Binds an EuDBIndex to list text; for example, an entry with RecordType 0 gets the
    /// "Dict_CgOrg_Suggestion1" format whatever its Tag is, because that test comes first.
    /// </summary>
    public class ShowWordExpConverter : Windows.UI.Xaml.Data.IValueConverter
    {
        //要返回的值
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            string showStr = string.Empty;
            // A bound value of another type makes this cast throw.
            EuDBIndex dbIndex = (EuDBIndex) value;

            // With the setting off, the empty string is returned and no lookup is made.
            if (App.AppSettings.ShowSimpleExpAtList)
            {
                if (dbIndex.RecordType >= 0)
                {
                    showStr = string.Format(LocalizedStrings.GetText("Dict_CgOrg_Suggestion1"), dbIndex.Word);
                }
                else if (dbIndex.Tag == QuavefenConstants.DBIDX_TAG_CgSuggestion)
                {
                    showStr = string.Format(LocalizedStrings.GetText("Dict_CgOrg_Suggestion"), dbIndex.Word);
                }
                else if (dbIndex.Tag == QuavefenConstants.DBIDX_TAG_LocalNotFound)
                {
                    showStr = LocalizedStrings.GetText("Dict_Search_Online");
                }
                else
                {
                    showStr = App.ShareQuavefenLibs().GetDicCompactExplain(dbIndex);
                }
            }

            return showStr;
        
        }



        /// <summary>
        /// One-way binding only; writing back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }

    }



    /// <summary>
    /// Same text choice as ShowWordExpConverter, but read from a search item view model, with a
    /// stale-task check and with lookup errors swallowed.
    /// </summary>
    public class ShowWordExpHomeSearchConverter : Windows.UI.Xaml.Data.IValueConverter
    {
        //要返回的值
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            string showStr = string.Empty;
            Quavefen.ViewModels.SearchItemViewModel itemModel = (Quavefen.ViewModels.SearchItemViewModel)value;

            // An item whose TaskFlag differs from the current App.TaskId gets an empty string, so
            // items from another search task trigger no lookup.
            if (itemModel.TaskFlag != App.TaskId)
            {
                return showStr;
            }

            if (App.AppSettings.ShowSimpleExpAtList)
            {
                // If formatting or the library lookup throws, showStr has not been assigned yet
                // and the empty string is returned.
                try
                {
                    if (itemModel.DbIndex.RecordType >= 0)
                    {
                        showStr = string.Format(LocalizedStrings.GetText("Dict_CgOrg_Suggestion1"), itemModel.DbIndex.Word);
                    }
                    else if (itemModel.DbIndex.Tag == QuavefenConstants.DBIDX_TAG_CgSuggestion)
                    {
                        showStr = string.Format(LocalizedStrings.GetText("Dict_CgOrg_Suggestion"), itemModel.DbIndex.Word);
                    }
                    else if (itemModel.DbIndex.Tag == QuavefenConstants.DBIDX_TAG_LocalNotFound)
                    {
                        showStr = LocalizedStrings.GetText("Dict_Search_Online");
                    }
                    else
                    {
                        showStr = App.ShareQuavefenLibs().GetDicCompactExplain(itemModel.DbIndex);
                    }
                }
                catch (Exception)
                {
                    
                    
                }

            }

            return showStr;

        }



        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }

    }

    /// <summary>
    /// Null becomes Collapsed; a non-null value that is not a bool makes the cast throw.
    /// </summary>
    public class BooleanToVisibilityConverter : Windows.UI.Xaml.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null)
            {
                return Visibility.Collapsed;

            }

            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }



        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Only Visible maps back to true; Collapsed maps to false.
            return (Visibility)value == Visibility.Visible;
        }

    }

    public class DictLeftIconBorderColorConverter : Windows.UI.Xaml.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // The as-cast yields null for a wrong type instead of throwing, so such values take
            // the fallback below.
            var dictInfo = value as QuaveFenInfo;

            // Anything that is not a QuaveFenInfo, including null, gets the application style
            // colour.
            if (dictInfo == null)
            {
                return new Windows.UI.Xaml.Media.SolidColorBrush(QuavefenUiHelper.ApplicationStyleColor());
            }

            //在线词典 #fffa6800
            if (dictInfo.IsOnlineDict)
            {
                return new Windows.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 250, 104, 0));
            }

            // Only DBType 2, 5 and 7 have their own colours; every other code gets the application
            // style colour.
            switch (dictInfo.DBType)
            {
                case 2: //#ff008a00
                    return new Windows.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 138, 0));

                case 5:  //#ffa4c400
                    return new Windows.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 164, 196, 0));

                case 7: //百科7  #ff60a917
                    return new Windows.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 96, 169, 23));

                default:  
                    return new Windows.UI.Xaml.Media.SolidColorBrush(QuavefenUiHelper.ApplicationStyleColor());
            }
          
        }
     
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Resolves web view URIs by taking only the URI's AbsolutePath and opening the file at that
    /// path under application data.
    /// </summary>
    public sealed class QuavefenStreamUriWinRtResolver : Windows.Web.IUriToStreamResolver
    {
        public Windows.Foundation.IAsyncOperation<Windows.Storage.Streams.IInputStream> UriToStreamAsync(System.Uri uri)
        {
            if (uri == null)
            {
                // A null URI fails at once with a plain Exception carrying no message.
                throw new Exception();
            }

            string path = uri.AbsolutePath;


            return getContent(path).AsAsyncOperation();
        }

        /// <summary>
        /// Opens the requested file from the application data folder.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <returns></returns>
        private async Task<Windows.Storage.Streams.IInputStream> getContent(string path)
        {
            try
            {
                path = path.Replace("//", "/"); 
                var uriPath = "ms-appdata://" + path;
                var localFileUri = new Uri(uriPath);

                var file = await StorageFile.GetFileFromApplicationUriAsync(localFileUri);
                
                Windows.Storage.Streams.IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.Read);
                // The returned input stream reads from the start of the file.
                return stream.GetInputStreamAt(0);
            }
            catch (Exception)
            {
                // Any failure, whether a bad URI, a missing file or an open error, surfaces as the
                // same "Invalid path" exception, and the original exception is dropped.
                throw new Exception("Invalid path");
            }
        }



    }

    static public class QuavefenUiHelper  //全局方法
    {
        public static Rect GetScreenBounds()
        {
            return  Windows.UI.Xaml.Window.Current.Bounds;
        }

        /// <summary>
        /// Uses the system accent colour resource when UseSystemColor is set, otherwise a fixed
        /// ARGB colour (255, 27, 161, 226).
        /// </summary>
        public static Color ApplicationStyleColor()
        {
            if (App.AppSettings.UseSystemColor)
            {
                return (Color)Windows.UI.Xaml.Application.Current.Resources["SystemColorControlAccentColor"];
            }

            return Color.FromArgb(255, 27, 161, 226);
        }



        #region  只用于单纯的字符串和数字转换
        public static string LangIdNumberFormat()
        {
            return "3";
        }


        public static string LangIdStringFormat()
        {
            return "en";
        }
        #endregion


        /// <summary>
        /// Sizes are in bytes; zero or negative gives a fixed placeholder. Below 1 MiB the result
        /// is in K: 1536 gives "1.50K". From 1 MiB up it is in M: 3145728 gives "3.00M". The "F"
        /// format uses two decimals in the current culture.
        /// </summary>
        public static string FileSizeToStr(double fileSize)
        {
            if (fileSize <= 0)
            {
                return "未知";
            }
            if (fileSize < 1024 * 1024)
            {
                return string.Format("{0:F}", fileSize / 1024.0) + "K";
            }
            else
            {
                return string.Format("{0:F}", fileSize / (1024 * 1024.0)) + "M";
            }

        }



        public static async Task<bool> DoesFileExistAsync(string fileName)
        {
            try
            {
                // GetFileAsync throws when the file is missing, so a missing file and any other
                // error both end in the catch and return false.
                StorageFile storageFile = await ApplicationData.Current.LocalFolder.GetFileAsync(fileName);
                return storageFile != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Holding handler that opens the flyout attached to the sender; the sender should be a
        /// FrameworkElement with a flyout attached in XAML.
        /// </summary>
        public static void ShowMenuAction(object sender, HoldingRoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            FlyoutBase flyout = FlyoutBase.GetAttachedFlyout(element);
            flyout.ShowAt(element);
        }



        public static bool IsValidEmail(string email)
        {
            string pattern = @"^[-a-zA-Z0-9][-.a-zA-Z0-9]*@[-.a-zA-Z0-9]+(\.[-.a-zA-Z0-9]+)*\.
    (com|edu|info|gov|int|mil|net|org|biz|name|museum|coop|aero|pro|tv|[a-zA-Z]{2})$";

            var result = false;
            var regEmail = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace);


            // Null or empty input is rejected without running the regex.
            if (string.IsNullOrEmpty(email))
            {
                result = false;
            }
            else
            {
                result = regEmail.IsMatch(email); //true or false
            }

            return result;

        }


 

        /// <summary>
        /// Same precedence as the list converters, but with no check of the ShowSimpleExpAtList
        /// setting and no exception handling, so lookup errors reach the caller.
        /// </summary>
        public static string GetWordExpFormat(EuDBIndex dbIndex)
        {

            if (dbIndex.RecordType >= 0)
            {
                return string.Format(LocalizedStrings.GetText("Dict_CgOrg_Suggestion1"), dbIndex.Word);
            }
            else if (dbIndex.Tag == QuavefenConstants.DBIDX_TAG_CgSuggestion)
            {
                return string.Format(LocalizedStrings.GetText("Dict_CgOrg_Suggestion"), dbIndex.Word);
            }
            else if (dbIndex.Tag == QuavefenConstants.DBIDX_TAG_LocalNotFound)
            {
                return LocalizedStrings.GetText("Dict_Search_Online");
            }
            else
            {
                return App.ShareQuavefenLibs().GetDicCompactExplain(dbIndex);
            }
        }

        /// <summary>
        /// Encoding turns newlines into "&lt;br&gt;" and spaces into "&amp;nbsp;"; decoding
        /// reverses this. For example "a b\nc" encodes to "a&amp;nbsp;b&lt;br&gt;c". Null or empty
        /// notes are returned unchanged.
        /// </summary>
        static public string NoteDecodeOrEnCode(string oldNote, bool isDecode)
        {
            if (string.IsNullOrEmpty(oldNote))
                return oldNote;

            if (!isDecode)
            {
                return oldNote.Replace("\n", "<br>").Replace(" ", "&nbsp;");
            }

            return oldNote.Replace("<br>", "\n").Replace("&nbsp;", " ");

        }


     
    

    }


}
