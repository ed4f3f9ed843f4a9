// Part of the plain stand-in of the Windows Runtime: the query-string decoder of Windows.Foundation.
using System;
using System.Collections.Generic;

namespace Windows.Foundation
{
    public sealed class WwwFormUrlDecoderEntry
    {
        internal WwwFormUrlDecoderEntry(string name, string value) { Name = name; Value = value; }
        public string Name { get; }
        public string Value { get; }
    }

    /// <summary>The name=value pairs of a query ("?a=1&amp;b=x+y" or without the "?"), decoded ('+' is a space).</summary>
    public sealed class WwwFormUrlDecoder : List<WwwFormUrlDecoderEntry>
    {
        public WwwFormUrlDecoder(string query)
        {
            foreach (var part in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = part.Split('=', 2);
                Add(new WwwFormUrlDecoderEntry(Decode(pair[0]), pair.Length > 1 ? Decode(pair[1]) : ""));
            }
        }

        private static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
    }
}
