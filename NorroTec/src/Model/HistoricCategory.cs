/*
 * Serialized shape of one historic category and its items, with each DataMember name matching its
 * JSON key exactly.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using Xamarin.Forms;

namespace NorroTec.Model
{
    [DataContract]
    public class HistoricCategory
	{
		[DataMember(Name = "HistoricCategoryID")]
		public int HistoricCategoryID { get; set; }

		[DataMember(Name = "HistoricCategoryName")]
		public string HistoricCategoryName { get; set; }

		[DataMember(Name = "Items")]
		public List<HistoricCategoryItem> Items { get; set; }
	}
}
