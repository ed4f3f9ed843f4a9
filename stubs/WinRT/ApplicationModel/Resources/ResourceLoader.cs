// Part of the plain stand-in of the Windows Runtime: string resources of Windows.ApplicationModel.Resources.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Windows.ApplicationModel.Resources
{
    /// <summary>Reads Strings/en/&lt;name&gt;.resw of the app's folder; GetString answers "" for a missing key or file, and "a/b" finds "a.b".</summary>
    public sealed class ResourceLoader
    {
        private static readonly ConcurrentDictionary<string, Dictionary<string, string>> s_cache = new ConcurrentDictionary<string, Dictionary<string, string>>();
        private readonly Dictionary<string, string> _strings;

        public ResourceLoader() : this("Resources") { }

        public ResourceLoader(string name)
        {
            _strings = s_cache.GetOrAdd(name, n =>
            {
                var file = Path.Combine(AppContext.BaseDirectory, "Strings", "en", n + ".resw");
                return !File.Exists(file) ? new Dictionary<string, string>()
                    : XDocument.Load(file).Root.Elements("data").Where(d => d.Attribute("name") != null).GroupBy(d => (string)d.Attribute("name")).ToDictionary(g => g.Key, g => (string)g.Last().Element("value") ?? "");
            });
        }

        public string GetString(string resource) =>
            _strings.TryGetValue(resource, out var s) || _strings.TryGetValue(resource.Replace('/', '.'), out s) ? s : "";
    }
}
