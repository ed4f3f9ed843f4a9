// Part of the plain stand-in of the Windows Runtime: Windows.Globalization.
using System.Collections.Generic;

namespace Windows.Globalization
{
    /// <summary>The app's languages: the phone speaks English (the app's strings are Strings/en).</summary>
    public static class ApplicationLanguages
    {
        public static IReadOnlyList<string> Languages { get; } = new[] { "en-US" };
    }
}
