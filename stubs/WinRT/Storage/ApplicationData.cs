// Part of the plain stand-in of the Windows Runtime: ApplicationData, its folders and its settings (Windows.Storage).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Windows.Foundation.Collections;

namespace Windows.Storage
{
    /// <summary>The app's data under the folder PHONE_APPDATA_DIR (default "appdata"): LocalState, TempState, settings.json.</summary>
    public sealed class ApplicationData
    {
        private static readonly Lazy<ApplicationData> s_current = new Lazy<ApplicationData>(() => new ApplicationData());
        private readonly Lazy<ApplicationDataContainer> _localSettings;

        private ApplicationData()
        {
            var dir = Environment.GetEnvironmentVariable("PHONE_APPDATA_DIR");
            RootPath = Directory.CreateDirectory(string.IsNullOrEmpty(dir) ? "appdata" : dir).FullName;
            _localSettings = new Lazy<ApplicationDataContainer>(() => new ApplicationDataContainer(Path.Combine(RootPath, "settings.json")));
        }

        public static ApplicationData Current => s_current.Value;
        internal string RootPath { get; }
        public StorageFolder LocalFolder => Folder("LocalState");
        public StorageFolder TemporaryFolder => Folder("TempState");
        public ApplicationDataContainer LocalSettings => _localSettings.Value;

        private StorageFolder Folder(string name) => new StorageFolder(Directory.CreateDirectory(Path.Combine(RootPath, name)).FullName);
    }

    public sealed class ApplicationDataContainer
    {
        internal ApplicationDataContainer(string file) { Values = new ApplicationDataContainerSettings(file); }
        public IPropertySet Values { get; }
    }

    /// <summary>Settings saved at once with their types (an int stays an int); a missing key reads null, setting null removes it.</summary>
    public sealed class ApplicationDataContainerSettings : IPropertySet
    {
        private readonly string _file;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal ApplicationDataContainerSettings(string file)
        {
            _file = file;
            try
            {
                foreach (var p in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)))
                    _values[p.Key] = Convert.ChangeType(p.Value[1], Type.GetType("System." + p.Value[0]), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is IOException || e is JsonException) { }
        }

        public object this[string key]
        {
            get { lock (_values) return _values.TryGetValue(key, out var v) ? v : null; }
            set
            {
                // Only System types that implement IConvertible are accepted here, so a Guid,
                // DateTimeOffset, TimeSpan or ApplicationDataCompositeValue throws, though the
                // Windows Runtime stores all of them; the runtime's limits on key and value size
                // are not checked in this stub.
                if (value != null && !(value is IConvertible && value.GetType().Namespace == "System")) throw new ArgumentException("Data of this type is not supported: " + value.GetType().FullName);
                lock (_values)
                {
                    if (value == null) _values.Remove(key);
                    else _values[key] = value;
                    Save();
                }
            }
        }

        public bool ContainsKey(string key) { lock (_values) return _values.ContainsKey(key); }

        public bool Remove(string key)
        {
            lock (_values)
            {
                var removed = _values.Remove(key);
                Save();
                return removed;
            }
        }

        private void Save()
        {
            var entries = _values.ToDictionary(p => p.Key, p => new[] { p.Value.GetType().Name, Convert.ToString(p.Value, CultureInfo.InvariantCulture) });
            File.WriteAllText(_file + ".tmp", JsonSerializer.Serialize(entries));
            File.Move(_file + ".tmp", _file, true);
        }
    }
}
