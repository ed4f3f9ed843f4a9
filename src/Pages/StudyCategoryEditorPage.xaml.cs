/*
 * Adds a word book or renames one, depending on the navigation parameter's edit_type.
 * OnNavigatedTo must run first, since it picks the mode and fills the name box. The save handler
 * then writes the trimmed name through the shared library, tells the static callback and goes
 * back.
 */
using System;
using System.Collections.Generic;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using Quavefen.Common;
using Quavefen.Support;
using libdict;

namespace Quavefen.Pages
{
    /// <summary>
    /// Adds a word book, or renames one.
    /// </summary>
    public sealed partial class StudyCategoryEditorPage : Page
    {
        private readonly NavigationHelper _navigationHelper;

        /// <summary>
        /// Static, set before each navigation here; told once the word book is saved.
        /// </summary>
        public static IAddStudyCategoryItemDoneCallback AddStudyCategoryDelegate;

        // 正在编辑的词单，添加时为 null
        private EuCategoryItem _editGroupItem;

        public StudyCategoryEditorPage()
        {
            InitializeComponent();
            // Passing false means the helper also answers the hardware back button while this page
            // is loaded.
            _navigationHelper = new NavigationHelper(this, false);
            SaveAppBarButton.Label = LocalizedStrings.ApplicationBarButtonSave;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The parameter must be a dictionary holding edit_type. Any intent type other than
            // EditGroupFromEdit opens the page for adding.
            var param = (Dictionary<String, Object>)e.Parameter;
            if ((QuavefenConstants.IntentType)param["edit_type"] == QuavefenConstants.IntentType.EditGroupFromEdit)
            {
                // In edit mode, edit_group_item must hold an EuCategoryItem. On save this same
                // object is renamed in place, so a caller that still holds it sees the new name.
                _editGroupItem = (EuCategoryItem)param["edit_group_item"];
                PageTitleTextBlock.Text = LocalizedStrings.PageGroupEditTitle;
                NameTextBox.Text = _editGroupItem.Name;
            }
            else
            {
                // This is reset on each navigation, so an add never renames the item left from an
                // earlier edit.
                _editGroupItem = null;
                PageTitleTextBlock.Text = LocalizedStrings.PageGroupAddTitle;
                NameTextBox.Text = string.Empty;
            }
        }

        private void SaveAppBarButton_OnClick(object sender, RoutedEventArgs e)
        {
            // An empty name saves nothing and the page stays open.
            var name = NameTextBox.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            if (_editGroupItem != null)
            {
                // The stored word book is renamed by its Catid before the object is. If this call
                // throws, the object keeps its old name.
                App.ShareQuavefenLibs().RenameStudyCategoryItem(_editGroupItem.Catid, name);
                _editGroupItem.Name = name;
            }
            else
            {
                App.ShareQuavefenLibs().AddStudyCategoryItem(name);
            }
            // The delegate is null when no caller set it. The save still happens, but no reload
            // notice is sent.
            if (AddStudyCategoryDelegate != null)
            {
                AddStudyCategoryDelegate.AddStudyCategoryItemDone();
            }
            // GoBack does nothing when the frame has no back entry, so the page then stays open.
            _navigationHelper.GoBack();
        }
    }
}
