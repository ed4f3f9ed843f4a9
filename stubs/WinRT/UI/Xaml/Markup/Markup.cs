// Part of the plain stand-in of the Windows Runtime: the public XAML markup types (Windows.UI.Xaml.Markup).
using System;

namespace Windows.UI.Xaml.Markup
{
    // Names the property that a XAML element's content goes to.
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public string Name;
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
    }

    public interface IComponentConnector
    {
        void Connect(int connectionId, object target);
    }

    public interface IXamlType
    {
        IXamlType BaseType { get; }
        string FullName { get; }
        bool IsConstructible { get; }
        Type UnderlyingType { get; }
        object ActivateInstance();
    }

    public interface IXamlMetadataProvider
    {
        IXamlType GetXamlType(Type type);
        IXamlType GetXamlType(string fullName);
        XmlnsDefinition[] GetXmlnsDefinitions();
    }

    public struct XmlnsDefinition
    {
    }
}
