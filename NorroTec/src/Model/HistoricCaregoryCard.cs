/*
 * HistoricCategoryScreen is one group: a collection of item rows together with the category's ID
 * and name, which a grouped list header can bind to. HistoricCategoryItemScreen holds one row's
 * display values, with its dates and status kept as strings.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using System.Collections.ObjectModel;
using System.Json;

namespace NorroTec.Model
{
	public class HistoricCategoryScreen : ObservableCollection<HistoricCategoryItemScreen>
    {
		public int HistoricCategoryID { get; set; }

		public string HistoricCategoryName { get; set; }
	}

    public class HistoricCategoryItemScreen : ModelBase
    {
		public int ItemID { get; set; }

		public int UserID { get; set; }

		public string ItemName { get; set; }

		public string ItemType { get; set; }

		public string DueDate { get; set; }

		public string ItemStatus { get; set; }

		public string ItemStatusColor { get; set; }

		public string ItemFinalizationDate { get; set; }
	}
}
