/*
 * Supplies the same template for every item of a list. The template is built from the
 * CellViewLastLibraryCarouselTop type on first use, then cached.
 */
using NorroTec.Core.CellView;
using Xamarin.Forms;

namespace NorroTec.Core.CellDataTemplate
{
    public class CellDataTemplateLastLibraryCarouselTop : DataTemplateSelector
    {
        private DataTemplate _dataTemplateLastLibraryCarouselTop;
        private DataTemplate DataTemplateLastLibraryCarouselTop
        {
            get
            {
                if (_dataTemplateLastLibraryCarouselTop == null)
                {
                    _dataTemplateLastLibraryCarouselTop = new DataTemplate(typeof(CellViewLastLibraryCarouselTop));
                }
                return _dataTemplateLastLibraryCarouselTop;
            }
        }

        /// <summary>
        /// The item and the container are ignored, so every row uses the same carousel cell view.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return DataTemplateLastLibraryCarouselTop;
        }
    }
}
