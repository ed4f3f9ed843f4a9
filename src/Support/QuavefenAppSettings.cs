/*
 * Persists user preferences as key/value pairs in the application's local settings container, with
 * one typed property per preference. Every getter goes through GetValueOrDefault, which returns
 * the stored value cast to the requested type, or the property's default when the key holds null.
 * Every setter goes through AddOrUpdateValue, which writes the value and reports whether it wrote.
 * Defaults are never written back, so a setting stays absent until first assigned. DetailFontSize
 * turns the stored font index into a size string through MappingFont, and assigning
 * ThemeSwitchIndex also triggers a style reload.
 */
using System;
using Windows.Storage;
using libdict;
namespace Quavefen.Support
{
    /// <summary>
    /// Contains various settings for our app
    /// </summary>
    public class QuavefenAppSettings
    {
        #region Constants and Private Members

        // The isolated storage where we save data
        private readonly ApplicationDataContainer _isolatedStore;

        // Key for whether or not to automatically pop up the search box
        private const string AutoPopKeyBoardKey = "AutoPopKeyBoardKey";

        // Key for whether or not to automatically chose English input method
        private const string AutoChooseEnglishKeyBoardKey = "AutoChooseEnglishKeyBoardKey";

        /// <summary>
        /// Each key string is the name under which its value is persisted; changing a string
        /// strands what is already stored under the old name, and the property falls back to its
        /// default.
        /// </summary>
        private const string TouchSearchAtDetailPageKey = "TouchSearchAtDetailPageKey";

        /// <summary>
        /// Unlike the other keys, this one uses a MAIN_ prefix; the stored name is exactly
        /// MAIN_PreferCHT.
        /// </summary>
        private const string PreferCHTInterfaceKey = "MAIN_PreferCHT";

        private const string DisableScreenLandscapeKey = "DisableScreenLandscapeKey";

        private const string UseSystemColorKey = "UseSystemColorKey";

        private const string DetailPageFontSizeKey = "DetailPageFontSizeKey";
        private const string ThemeWithIndexKey = "ThemeWithIndexKey";

        private const string AutoSpeakWordKey = "AutoSpeakWordKey";
        private const string AutoSearchPasteWordKey = "AutoSearchPasteWordKey";
        private const string ShowTranslateAtListKey = "ShowTranslateAtListKey";

        private const string AutoClearOldCacheKey = "AutoClearOldCacheKey";
        private const string AutoSyncKey = "AutoSyncKey";
        private const string InstalledDateKey = "InstalledDateKey";

        

        // Default value for our settings
        private const bool AutoPopKeyBoardDefault = true;

        private const bool AutoChooseEnglishKeyBoardDefault = true;

        /// <summary>
        /// Default for ShowExpUsePopWindow, whose key is declared at the end of the class.
        /// </summary>
        private const bool ShowExpUsePopWindowDefualt = true;

        private const bool TouchSearchAtDetailPageDefault = true;

        private const bool DisableScreenLandscapeDefault = true;

        private const bool UseSystemColorDefault = false;

        /// <summary>
        /// An index into MappingFont, not a size: 1 selects "14".
        /// </summary>
        private const int DetailPageFontSizeDefault = 1;
        private const int ThemeWithIndexDefault = 0;

        /// <summary>
        /// Sizes by index 0 to 4. DetailFontSize returns MappingFont[DetailPageFontSize], so a
        /// stored index of 3 gives "18", and any index outside 0 to 4 throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static readonly string[] MappingFont =
            new[]
                {
                    "12", 
                    "14", 
                    "16", 
                    "18", 
                    "24"
                };

        private const bool AutoSpeakWordDefault = false;
        private const bool AutoSearchPasteWordDefault = false;
        private const bool ShowTranslateAtListDefault = true;
        private const bool AutoSyncDefault = true;
        /// <summary>
        /// Stored and read back as int, so the key must not be written with another numeric type.
        /// </summary>
        private const int AutoClearOldCacheDefault = 1;

        #endregion


        #region Constructor

        public QuavefenAppSettings()
        {
            try
            {
                // If LocalSettings can't be obtained, the exception is swallowed and
                // _isolatedStore stays null; every getter and setter dereferences it.
                _isolatedStore = ApplicationData.Current.LocalSettings;
            }

            catch (Exception)
            {
            }

        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets wether the app automatically pop up the search box
        /// </summary>
        public bool AutoPopKeyBoard
        {
            get { return GetValueOrDefault(AutoPopKeyBoardKey, AutoPopKeyBoardDefault); }
            set { AddOrUpdateValue(AutoPopKeyBoardKey, value); }
        }

        /// <summary>
        /// Gets or sets wether the app automatically chose English input method
        /// </summary>
        public bool AutoChooseEnglishKeyBoard
        {
            get { return GetValueOrDefault(AutoChooseEnglishKeyBoardKey, AutoChooseEnglishKeyBoardDefault); }
            set { AddOrUpdateValue(AutoChooseEnglishKeyBoardKey, value); }
        }


        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true when it writes. A key whose stored value is null counts as absent and is
        /// always written; otherwise the write happens only when the stored object and value
        /// compare unequal under the object != operator, which compares references.
        /// </summary>
        public bool AddOrUpdateValue(string Key, Object value)
        {
            bool valueChanged = false;

            // If the key exists
            if (_isolatedStore.Values[Key] != null)
            {
                // If the value has changed
                if (_isolatedStore.Values[Key] != value)
                {
                    // Store the new value
                    _isolatedStore.Values[Key] = value;
                    valueChanged = true;
                }
            }
            // Otherwise create the key.
            else
            {
                _isolatedStore.Values[Key] = value;
                valueChanged = true;
            }
            return valueChanged;
        }

        /// <summary>
        /// Returns the stored value cast to valueType, or defaultValue when the key is missing or
        /// holds null. The cast is an unboxing conversion, so a value stored as another type, such
        /// as an int read as bool, throws InvalidCastException instead of falling back.
        /// </summary>
        public valueType GetValueOrDefault<valueType>(string Key,
                                                      valueType defaultValue)
        {
            valueType value;

            if (_isolatedStore.Values[Key] != null)
            {
                value = (valueType)_isolatedStore.Values[Key];
            }
            else
            {
                value = defaultValue;
            }
            return value;

        }
        #endregion

        public bool TouchSearchAtDetailPage
        {
            get
            {
                return GetValueOrDefault(TouchSearchAtDetailPageKey, TouchSearchAtDetailPageDefault);
            }
            set
            {
                AddOrUpdateValue(TouchSearchAtDetailPageKey, value);
            }
        }

        public bool PreferUseCht
        {
            get
            {
                // The default here is the literal false rather than a named constant.
                return GetValueOrDefault(PreferCHTInterfaceKey, false);
            }
            set
            {
                AddOrUpdateValue(PreferCHTInterfaceKey, value);
            }
        }

        public bool DisableScreenLandscape
        {
            get
            {
                return GetValueOrDefault(DisableScreenLandscapeKey, DisableScreenLandscapeDefault);
            }
            set
            {
                AddOrUpdateValue(DisableScreenLandscapeKey, value);
            }
        }

        public bool UseSystemColor
        {
            get
            {
                return GetValueOrDefault(UseSystemColorKey, UseSystemColorDefault);
            }
            set
            {
                AddOrUpdateValue(UseSystemColorKey, value);
            }
        }

        /// <summary>
        /// Reads the index from storage on every call; with nothing stored it returns "14".
        /// </summary>
        public string DetailFontSize()
        {
            return MappingFont[DetailPageFontSize];
        }


        public bool AutoSpeakWord
        {
            get
            {
                return GetValueOrDefault(AutoSpeakWordKey, AutoSpeakWordDefault);
            }
            set
            {
                AddOrUpdateValue(AutoSpeakWordKey, value);
            }
        }

        public bool ShowSimpleExpAtList
        {
            get
            {
                // ShowSimpleExpAtList persists under ShowTranslateAtListKey, so its stored name is
                // ShowTranslateAtListKey.
                return GetValueOrDefault(ShowTranslateAtListKey, ShowTranslateAtListDefault);
            }
            set
            {
                AddOrUpdateValue(ShowTranslateAtListKey, value);
            }
        }

        public bool AutoSync
        {
            get
            {
                return GetValueOrDefault(AutoSyncKey, AutoSyncDefault);
            }
            set
            {
                AddOrUpdateValue(AutoSyncKey, value);
            }
        }
        

        public bool AutoSearchPasteWord
        {
            get
            {
                return GetValueOrDefault(AutoSearchPasteWordKey, AutoSearchPasteWordDefault);
            }
            set
            {
                AddOrUpdateValue(AutoSearchPasteWordKey, value);
            }
        }

        public int AutoClearOldCache
        {
            get
            {
                return GetValueOrDefault(AutoClearOldCacheKey, AutoClearOldCacheDefault);
            }
            set
            {
                AddOrUpdateValue(AutoClearOldCacheKey, value);
            }
        }

        public int DetailPageFontSize
        {
            get
            {
                return GetValueOrDefault(DetailPageFontSizeKey, DetailPageFontSizeDefault);
            }
            set
            {
                AddOrUpdateValue(DetailPageFontSizeKey, value);
            }
        }

        public int ThemeSwitchIndex
        {
            get
            {
                return GetValueOrDefault(ThemeWithIndexKey, ThemeWithIndexDefault);
            }
            set
            {
                // The value is stored before ReloadExpStyle runs, so anything that reload reads
                // from these settings already sees the new index. The reload runs on every
                // assignment, whatever AddOrUpdateValue returns.
                AddOrUpdateValue(ThemeWithIndexKey, value);
                App.ShareQuavefenLibs().ReloadExpStyle();
            }
        }

        /// <summary>
        /// 判断软件是否过期
        /// </summary>
        /// <returns></returns>
        public bool IsExpired()
        {
            // Always returns false; nothing stored is consulted.
            return false;
        }

        #region Show/Not Show pop window a bottom.
        public bool ShowExpUsePopWindow
        {
            get
            {
                return GetValueOrDefault(ShowExpUsePopWindowKey, ShowExpUsePopWindowDefualt);
            }
            set
            {
                AddOrUpdateValue(ShowExpUsePopWindowKey, value);
            }
        }
        /// <summary>
        /// Declared after the property that uses it, which a const allows. The stored name ends in
        /// a lower-case key.
        /// </summary>
        private const string ShowExpUsePopWindowKey = "ShowExpUsePopWindowkey";
        #endregion
    }
}
