// Part of the plain stand-in of the Windows Runtime: the property sets of Windows.Foundation.Collections.
namespace Windows.Foundation.Collections
{
    public interface IPropertySet
    {
        object this[string key] { get; set; }
        bool ContainsKey(string key);
        bool Remove(string key);
    }
}
