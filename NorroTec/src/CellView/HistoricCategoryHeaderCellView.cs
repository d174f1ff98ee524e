/*
 * Header cell for a grouped list, binding the card's category name to HistoricCategoryName on
 * HistoricCategoryScreen.
 */
using Xamarin.Forms;
using NorroTec.Core.Base;
using NorroTec.View;
using NorroTec.Base;

namespace NorroTec.CellView
{
	public class HistoricCategoryHeaderCellView : ViewCell
	{
		public HistoricCategoryHeaderCellView()
		{
			var card = new HistoricCategoryHeaderCardView();
			card.SetBinding(HistoricCategoryHeaderCardView.CategoryNameProperty, "HistoricCategoryName");

			View = card;
		}
	}
}
