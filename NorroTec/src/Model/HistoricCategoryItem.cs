/*
 * Serialized shape of one item inside a historic category. Its dates and status colour are
 * strings, and its names match HistoricCategoryItemScreen, which also has a UserID.
 */
using System.Runtime.Serialization;

namespace NorroTec.Model
{
	[DataContract]
	public class HistoricCategoryItem
	{
		[DataMember(Name = "ItemID")]
		public int ItemID { get; set; }

		[DataMember(Name = "ItemName")]
		public string ItemName { get; set; }

		[DataMember(Name = "ItemType")]
		public string ItemType { get; set; }

		[DataMember(Name = "DueDate")]
		public string DueDate { get; set; }

		[DataMember(Name = "ItemStatus")]
		public string ItemStatus { get; set; }

		[DataMember(Name = "ItemStatusColor")]
		public string ItemStatusColor { get; set; }

		[DataMember(Name = "ItemFinalizationDate")]
		public string ItemFinalizationDate { get; set; }
	}
}
