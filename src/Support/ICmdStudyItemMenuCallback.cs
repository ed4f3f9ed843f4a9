using Quavefen.ViewModels;
using libdict;

namespace Quavefen.Support
{
    /// <summary>
    /// Receives the edit note, delete and open actions of a study list entry's menu.
    /// </summary>
    public interface ICmdStudyItemMenuCallback
    {
        void EditCommand(EuCustomizeListItem item);
        void DeleteCommand(StudyGroupItemModel item);
        void OpenWordDetailCommand(StudyGroupItemModel item);
    }
}
