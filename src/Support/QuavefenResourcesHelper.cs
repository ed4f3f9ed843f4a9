using System.Text;
using Windows.ApplicationModel.Resources;
using Windows.Storage;

namespace Quavefen.Support
{
    public static class QuavefenResourcesHelper
    {
        private static ResourceLoader _loaderMain;
        private static ResourceLoader _loaderLanguage;

        public static void Init(ResourceLoader loader, ResourceLoader loaderLanguage)
        {
            _loaderMain = loader;
            _loaderLanguage = loaderLanguage;
        }

        /// <summary>
        /// Tries the language-specific loader first and falls back to the main loader when that
        /// text is null or empty; any exception is logged and yields null.
        /// </summary>
        public static string GetText(string key)
        {
            try
            {
                // Only the main loader is checked, so loaders set by Init are kept even if the
                // language one is null, which then throws at GetString.
                if (_loaderMain == null)
                {
                    Init(new ResourceLoader(), new ResourceLoader("Resources_language"));
                }

                var text = _loaderLanguage.GetString(key);
                if (_loaderMain != null)
                    return string.IsNullOrEmpty(text) ? _loaderMain.GetString(key) : text;
            }
            catch (System.Exception exception)
            {
                App.WpLog(exception);
            }

            return null;
        }
    }
}
