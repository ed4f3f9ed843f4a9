using Quavefen.ViewModels;

namespace Quavefen.Support
{
    /// <summary>
    /// Receives the delete action of a row in the search history list.
    /// </summary>
    public interface ICmdHistoryListViewEditCallback
    {
        void OnDeleteHistoryItemAction(SearchItemViewModel item);
    }
}
