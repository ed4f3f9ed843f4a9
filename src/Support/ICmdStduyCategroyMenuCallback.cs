/*
 * Callback contract that StudyCategroyModel binds its four item commands to; each method takes the
 * StudyCategroyModel being acted on.
 */
using Quavefen.Support.UI;
using Quavefen.ViewModels;

namespace Quavefen.Support
{
    public interface ICmdStduyCategroyMenuCallback
    {
        void SetSelectedCategroyAction(StudyCategroyModel item);
        void OpenCategroyAction(StudyCategroyModel catItem);
        void EditCategroyAction(StudyCategroyModel catItem);
        void DeleteCategroyAction(StudyCategroyModel catItem);
    }
}
