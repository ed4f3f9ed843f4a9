namespace Quavefen.Support
{
    /// <summary>
    /// Told when a word book has been added or edited, so the list of word books can be reloaded.
    /// </summary>
    public interface IAddStudyCategoryItemDoneCallback
    {
        void AddStudyCategoryItemDone();
    }
}
