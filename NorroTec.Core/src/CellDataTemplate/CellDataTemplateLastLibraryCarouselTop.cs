/*
 * Gives every item, whatever its type, a CellViewLastLibraryCarouselTop cell. The template is
 * built on first request and cached.
 */
using Xamarin.Forms;
using NorroTec.Core.CellView;

namespace NorroTec.Core.CellDataTemplate
{
    public class CellDataTemplateLastLibraryCarouselTop : DataTemplateSelector
    {
        private DataTemplate _dataTemplateLastLibraryCarouselTop;

        private DataTemplate DataTemplateLastLibraryCarouselTop
        {
            get
            {
                if(_dataTemplateLastLibraryCarouselTop == null)
                {
                    // With the Type-based constructor, Xamarin.Forms creates a new view instance
                    // for each cell.
                    _dataTemplateLastLibraryCarouselTop = new DataTemplate(typeof(CellViewLastLibraryCarouselTop));
                }
                return _dataTemplateLastLibraryCarouselTop;
            }
        }

        /// <summary>
        /// Both item and container are ignored, so the choice never changes.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return DataTemplateLastLibraryCarouselTop;
        }
    }
}
