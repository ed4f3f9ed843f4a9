// Part of the plain stand-in of the Windows Runtime: brushes, image sources and the tree walker (Windows.UI.Xaml.Media).
using System.Linq;

namespace Windows.UI.Xaml.Media
{
    public enum Stretch { Uniform = 2, UniformToFill = 3 }

    public class Brush : DependencyObject
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    // The base of the image sources (the bitmap types derive from it).
    public class ImageSource : DependencyObject
    {
        protected ImageSource() { }
    }

    // Walks the elements shown on the screen (no layout: children are the logical children shown).
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference) => (reference as UIElement)?.VisualChildren().Count(c => c != null) ?? 0;

        public static DependencyObject GetChild(DependencyObject reference, int childIndex) => ((UIElement)reference).VisualChildren().Where(c => c != null).ElementAt(childIndex);

        public static DependencyObject GetParent(DependencyObject reference) => (reference as UIElement)?.RoutingParent;
    }
}
