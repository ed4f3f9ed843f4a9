/*
 * View model for one study category row. It copies the name from an EuCategoryItem and exposes
 * four commands that forward to an ICmdStduyCategroyMenuCallback. IsNormalItem and CanDeleteItem
 * classify the row by its Catid against the special category constants.
 */
using Quavefen.Support;
using Quavefen.Support.UI;
using libdict;

namespace Quavefen.ViewModels
{
    public class StudyCategroyModel
    {
        /// <summary>
        /// Static and overwritten by every constructor call. Each instance's commands stay bound to
        /// the callback passed to its own constructor.
        /// </summary>
        public static ICmdStduyCategroyMenuCallback CmdInterface;

        public string ItemName { get; set; }
        public string TotalCount { get; set; }
        public bool IsSelected { get; set; }

        public EuCategoryItem EuCategory { get; set; }

        public DelegateCommand<StudyCategroyModel> SetSelectedCommand { get; set; }
        public DelegateCommand<StudyCategroyModel> OpenDeatailCommand { get; set; }
        public DelegateCommand<StudyCategroyModel> EditGroupCommand { get; set; }
        public DelegateCommand<StudyCategroyModel> DeleteGroupCommand { get; set; }

        /// <summary>
        /// euItem is dereferenced immediately, and callback is used to build the commands, so
        /// neither may be null.
        /// </summary>
        public StudyCategroyModel(EuCategoryItem euItem, string count, bool isChecked, ICmdStduyCategroyMenuCallback callback)
        {
            CmdInterface = callback;
            EuCategory = euItem;
            ItemName = euItem.Name;
            TotalCount = count;
            IsSelected = isChecked;

            // Method groups capture the callback instance at this moment. A later reassignment of
            // CmdInterface does not retarget these commands.
            SetSelectedCommand = new DelegateCommand<StudyCategroyModel>(CmdInterface.SetSelectedCategroyAction);
            OpenDeatailCommand = new DelegateCommand<StudyCategroyModel>(CmdInterface.OpenCategroyAction);
            EditGroupCommand = new DelegateCommand<StudyCategroyModel>(CmdInterface.EditCategroyAction);
            DeleteGroupCommand = new DelegateCommand<StudyCategroyModel>(CmdInterface.DeleteCategroyAction);
        }

        /// <summary>
        /// False for a missing category or Catid -1, -2 or -3.
        /// </summary>
        public bool IsNormalItem
        {
            get
            {
                return EuCategory != null &&
                       (EuCategory.Catid != QuavefenConstants.StudyCategoryAll) &&
                       (EuCategory.Catid != QuavefenConstants.StudyCategoryNote) &&
                       (EuCategory.Catid != QuavefenConstants.StudyCategoryHistory);
            }
        }

        /// <summary>
        /// Same checks as IsNormalItem, and also excludes StudyCategoryDefault, so that category is
        /// normal but not deletable.
        /// </summary>
        public bool CanDeleteItem
        {
            get
            {
                return EuCategory != null &&
                       (EuCategory.Catid != QuavefenConstants.StudyCategoryAll) &&
                       (EuCategory.Catid != QuavefenConstants.StudyCategoryNote) &&
                       (EuCategory.Catid != QuavefenConstants.StudyCategoryHistory) &&
                       EuCategory.Catid != QuavefenConstants.StudyCategoryDefault;
            }
        }


        /// <summary>
        /// For example, "Words by 12, ISSelected: True".
        /// </summary>
        public override string ToString()
        {
            return ItemName + " by " + TotalCount + ", ISSelected: " + IsSelected;
        }
    }
}
