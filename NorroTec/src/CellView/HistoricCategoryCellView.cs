/*
 * Builds list cells that show a HistoricCategoryItemScreen as a card and pass taps to a delegate.
 * GetInstance builds the cell through InstancesController when a custom one is registered, and
 * through the plain constructor otherwise. Card properties bind by name against the cell's
 * BindingContext. A tap casts that context and hands it to OpenWebPage.
 */
using NorroTec.Base;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using NorroTec.Api;
using NorroTec.View;
using System;
using Xamarin.Forms;
using NorroTec.Model;

namespace NorroTec.CellView
{
    public class HistoricCategoryCellView : ViewCell
    {
        /// <summary>
        /// This controller is static, so every cell created through GetInstance shares it.
        /// </summary>
        protected static InstancesController<HistoricCategoryCellView> ictrl = new InstancesController<HistoricCategoryCellView>();
        public interface ICellViewHistoricCategory
        {
            void OpenWebPage(HistoricCategoryItemScreen item);
        }

        protected ICellViewHistoricCategory delegateCellViewLibrary;

        public static HistoricCategoryCellView GetInstance(ICellViewHistoricCategory delegateCellViewLibrary)
        {
            if (!ictrl.HasCustom())
                return new HistoricCategoryCellView(delegateCellViewLibrary);

            return HistoricCategoryCellView.ictrl.GetInstance(InstancesController<HistoricCategoryCellView>.BuildConstructor.Default, delegateCellViewLibrary);
        }

        [IoCConstructor]
        public HistoricCategoryCellView(ICellViewHistoricCategory delegateCellViewLibrary)
        {
            this.delegateCellViewLibrary = delegateCellViewLibrary;

            var card = new HistoricCategoryCardView();

            // These paths are property names on HistoricCategoryItemScreen, and a binding whose
            // name does not match shows nothing and raises no error.
            card.SetBinding(HistoricCategoryCardView.CourseNameProperty, "ItemName");
            card.SetBinding(HistoricCategoryCardView.FinishedDateProperty, "ItemFinalizationDate");
            card.SetBinding(HistoricCategoryCardView.ExpirationDateProperty, "DueDate");
            card.SetBinding(HistoricCategoryCardView.ItemStatusProperty, "ItemStatus");
            card.SetBinding(HistoricCategoryCardView.ItemStatusColorProperty, "ItemStatusColor");

            View = card;

            this.Tapped += new EventHandler(HistoricCategoryCellView_Tapped);
        }

        protected void HistoricCategoryCellView_Tapped(object sender, EventArgs e)
        {
            // A BindingContext of another type throws InvalidCastException here, and a null
            // context reaches OpenWebPage as null.
            var item = (HistoricCategoryItemScreen)BindingContext;

            delegateCellViewLibrary.OpenWebPage(item);
        }
    }
}
