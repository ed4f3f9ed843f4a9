// Part of the plain stand-in of the Windows Runtime: transitions, which run no animation (Windows.UI.Xaml.Media.Animation).
using System.Collections.ObjectModel;

namespace Windows.UI.Xaml.Media.Animation
{
    public class Transition : DependencyObject
    {
    }

    public sealed class TransitionCollection : Collection<Transition>
    {
    }

    public sealed class NavigationThemeTransition : Transition
    {
    }
}
