/*
 * Picks, each time the binding context changes, which view this 70-unit list row shows. A
 * CategoryLibrary item gets a category layout, and a DocumentLibrary item gets a library layout;
 * each is driven by the delegate passed in at construction.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using NorroTec.Core.View;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
    public class CellViewCategoryLibrary : ViewCell
    {
        CellViewLibrary.ICellViewLibrary DelegateCellViewLibrary;
        CellViewCategory.ICellViewCategory DelegateCellViewCategory;

        public CellViewCategoryLibrary(CellViewLibrary.ICellViewLibrary delegateCellViewLibrary, CellViewCategory.ICellViewCategory delegateCellViewCategory)
        {
            DelegateCellViewLibrary = delegateCellViewLibrary;
            DelegateCellViewCategory = delegateCellViewCategory;
            this.Height = 70;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // For any other context type neither branch runs, and the row keeps the View it had
            // before.
            if (this.BindingContext is CategoryLibrary)
            {
                // A new CellViewCategory is built on every rebinding, and only its View is kept as
                // this row's content.
                CellViewCategory cellViewCategory = new CellViewCategory(DelegateCellViewCategory)
                {
                    BindingContext = this.BindingContext as CategoryLibrary
                };

                this.View = cellViewCategory.View;
            }
            else if (this.BindingContext is DocumentLibrary)
            {
                // The library layout comes from GetInstance with the library delegate rather than
                // being constructed here; its View then replaces this row's content.
                CellViewLibrary cellViewLibrary = CellViewLibrary.GetInstance(DelegateCellViewLibrary);
                cellViewLibrary.BindingContext = this.BindingContext as DocumentLibrary;
                this.View = cellViewLibrary.View;
            }
        }
    }
}
