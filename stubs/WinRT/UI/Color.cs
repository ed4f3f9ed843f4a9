// Part of the plain stand-in of the Windows Runtime: Windows.UI colours.
using System.Globalization;
using System.Reflection;

namespace Windows.UI
{
    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
    }

    public static class ColorHelper
    {
        public static Color FromArgb(byte a, byte r, byte g, byte b) => Color.FromArgb(a, r, g, b);
    }

    // The named colours the stand-in and the XAML use (the loader reads colour names through this class).
    public static class Colors
    {
        public static Color Transparent => Color.FromArgb(0, 255, 255, 255);
        public static Color Black => Color.FromArgb(255, 0, 0, 0);
        public static Color White => Color.FromArgb(255, 255, 255, 255);

        internal static bool TryParse(string name, out Color color)
        {
            var p = typeof(Colors).GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            color = p == null ? default : (Color)p.GetValue(null);
            return p != null;
        }
    }
}
