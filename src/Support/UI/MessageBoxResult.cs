namespace Quavefen.Support.UI
{
    /// <summary>
    /// The button the user chose in a MessageBoxHelper dialog; None when the dialog closed without
    /// one.
    /// </summary>
    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No
    }
}
