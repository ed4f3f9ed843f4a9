/*
 * Data holder pairing a category name with its count text.
 */
using libdict;

namespace Quavefen.ViewModels
{
    public class DictCategoryItemModel
    {
        public string CategoryName { get; set; }
        public string CategoryGroupItemCount { get; set; }
    }
}
