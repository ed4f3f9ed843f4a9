/*
 * View model for one word entry in a study group. It wraps an EuCustomizeListItem, exposes its
 * note through QuavefenUiHelper, and routes edit, delete and open actions to an
 * ICmdStudyItemMenuCallback.
 */
using Quavefen.Support;
using Quavefen.Support.UI;
using libdict;

namespace Quavefen.ViewModels
{
    public class StudyGroupItemModel
    {
        public ICmdStudyItemMenuCallback MenuCallback;

        private string _note;

        public EuCustomizeListItem Customize { get; set; }

        public string Note
        {
            get
            {
                // Recomputed on every read from Customize.Note, so Customize must be set first.
                return QuavefenUiHelper.NoteDecodeOrEnCode(Customize.Note, true);
            }
        }


        public DelegateCommand<EuCustomizeListItem> EditCommand
        {
            // Each read creates a new command from the current MenuCallback, which must be
            // assigned before the view binds. This command takes the raw list item, unlike the
            // others.
            get { return new DelegateCommand<EuCustomizeListItem>(MenuCallback.EditCommand); }
        }

        public DelegateCommand<StudyGroupItemModel> DeleteCommand
        {
            get { return new DelegateCommand<StudyGroupItemModel>(MenuCallback.DeleteCommand); }
        }

        public DelegateCommand<StudyGroupItemModel> OpenWordDetailCommand
        {
            get { return new DelegateCommand<StudyGroupItemModel>(MenuCallback.OpenWordDetailCommand); }
        }
    }
}
