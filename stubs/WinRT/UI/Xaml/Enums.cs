// Part of the plain stand-in of the Windows Runtime: the small value types and enumerations of Windows.UI.Xaml.
namespace Windows.UI.Xaml
{
    public enum Visibility { Visible = 0, Collapsed = 1 }
    /// <summary>
    /// Right, which is 2 in the Windows Runtime, is not defined in this stub.
    /// </summary>
    public enum HorizontalAlignment { Left = 0, Center = 1, Stretch = 3 }
    public enum VerticalAlignment { Top = 0, Center = 1, Bottom = 2, Stretch = 3 }
    public enum TextWrapping { NoWrap = 1, Wrap = 2 }
    public enum TextTrimming { None = 0, CharacterEllipsis = 1 }
    public enum ApplicationTheme { Light = 0, Dark = 1 }
    /// <summary>
    /// Unfocused, which is 0 in the Windows Runtime, is missing here.
    /// </summary>
    public enum FocusState { Pointer = 1, Keyboard = 2, Programmatic = 3 }
    public enum GridUnitType { Auto = 0, Pixel = 1, Star = 2 }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;

        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }
    }
}
