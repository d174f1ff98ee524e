/*
 * Models a track's enrollment detail, the tree of structures and items that make up a track, and
 * records of enrollments that can be changed. TrackStruct and TrackItem nest recursively: a
 * structure holds substructures and items, an item may hold a TrackSub with its own structures,
 * and an item may list further items. TrackStructGroup is itself the list of its items while
 * carrying the structure's header fields. Date text is parsed into DateTime values, and colors,
 * formatted text and visibility flags are derived for the UI.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using NorroTec.Core.Resource;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xamarin.Forms;

namespace NorroTec.Core.Model
{
    /// <summary>
    /// Describes a changeable enrollment with status, progress and finalization date; NameFormatted
    /// pairs the name with the date or a fallback text.
    /// </summary>
    [DataContract]
    public class TrackEnrollForChange
    {
        [DataMember(Name = "StatusCode")]
        public int StatusCode { get; set; }
        [DataMember(Name = "StatusDescription")]
        public string StatusDescription { get; set; }
        [DataMember(Name = "EnrollmentID")]
        public int EnrollmentID { get; set; }
        [DataMember(Name = "HistoryID")]
        public int HistoryID { get; set; }
        [DataMember(Name = "IsEquiv")]
        public bool IsEquiv { get; set; }
        [DataMember(Name = "Info")]
        public string Info { get; set; }
        [DataMember(Name = "Active")]
        public bool Active { get; set; }
        [DataMember(Name = "Name")]
        public string Name { get; set; }
        [DataMember(Name = "FinalizationDate")]
        public string FinalizationDateStr
        {
            get { return string.Empty; }
            set { if (!string.IsNullOrEmpty(value)) FinalizationDate = DateTime.Parse(value); }
        }
        public DateTime FinalizationDate { get; set; }
        [DataMember(Name = "Progress")]
        public double Progress { get; set; }
        /// <summary>
        /// N0 rounds to a whole number with the current culture's grouping, and the result is
        /// left-padded to four characters. For example, 5 gives "  5%", 42 gives " 42%", and 99.6
        /// gives "100%". Longer results are not cut.
        /// </summary>
        public string ProgressFormatted => $"{this.Progress.ToString("N0")}%".PadLeft(4, ' ');
        /// <summary>
        /// Builds a new FormattedString on each read. The first span is the name in bold. The
        /// second is AppResource.DO while FinalizationDate is DateTime.MinValue; otherwise it is
        /// DateFinalizationIn formatted with the short date.
        /// </summary>
        public FormattedString NameFormatted 
        {
            get
            {
                var f = new FormattedString();
                f.Spans.Add(new Span() { Text = this.Name, FontAttributes = FontAttributes.Bold });
                f.Spans.Add(new Span() { Text = this.FinalizationDate == DateTime.MinValue ? AppResource.DO : string.Format(AppResource.DateFinalizationIn, this.FinalizationDate.ToString("d")), FontAttributes = FontAttributes.None });
                return f;
            }
        }
    }
    /// <summary>
    /// Holds one track's enrollment detail: dates, progress, profit against a minimum, status, and
    /// flags for what the user may do.
    /// </summary>
    [DataContract]
    public class TrackDetail
    {
        [DataMember(Name = "TrackId")]
        public int TrackId { get; set; }
        [DataMember(Name = "EnrollDate")]
        public string EnrollDateStr {
            get { return string.Empty; }
            set { EnrollDate = DateTime.Parse(value); }
        }
        public DateTime EnrollDate { get; set; }
        [DataMember(Name = "StartDate")]
        public string StartDateStr
        {
            get { return string.Empty; }
            set { StartDate = DateTime.Parse(value); }
        }
        public DateTime? StartDate { get; set; }
        [DataMember(Name = "EndDate")]
        public string EndDateStr
        {
            get { return string.Empty; }
            set { EndDate = DateTime.Parse(value); }
        }
        public DateTime? EndDate { get; set; }
        [DataMember(Name = "ExpireDate")]
        public string ExpireDateStr
        {
            get { return string.Empty; }
            set { ExpireDate = DateTime.Parse(value); }
        }
        public DateTime? ExpireDate { get; set; }
        [DataMember(Name = "Progress")]
        public double Progress { get; set; }
        [DataMember(Name = "Profit")]
        public double Profit { get; set; }
        [DataMember(Name = "MinProfit")]
        public double MinProfit { get; set; }
        [DataMember(Name = "StatusCode")]
        public int? StatusCode { get; set; }
        [DataMember(Name = "StatusDescription")]
        public string StatusDescription { get; set; }
        [DataMember(Name = "NotAllowUserFinalizeEnroll")]
        public bool NotAllowUserFinalizeEnroll { get; set; }
        [DataMember(Name = "NeedEnrollmentApproval")]
        public bool NeedEnrollmentApproval { get; set; }
        [DataMember(Name = "AllowClose")]
        public bool AllowClose { get; set; }
        [DataMember(Name = "AllowCancel")]
        public bool AllowCancel { get; set; }
        [DataMember(Name = "FinalizationDate")]
        public string FinalizationDateStr
        {
            get { return string.Empty; }
            set { if (!string.IsNullOrEmpty(value)) FinalizationDate = DateTime.Parse(value); }
        }
        public DateTime? FinalizationDate { get; set; }
        /// <summary>
        /// Zero is tested first, so a zero profit is gray even when MinProfit is negative, and a
        /// profit equal to MinProfit counts as red. With MinProfit 6, a profit of 6 is red and 6.5
        /// is green.
        /// </summary>
        public Color ProfitColor {
            get {
                /*Conforme solicitado pelo designio, 
                 * caso seja resultado seja zero apresentaremos na cor cinza, 
                 * se ficar abaixo da nota mínima exibiremos na cor vermelha 
                 * e se estiver acima exibiremos na cor verde.
                 */ 
                if (this.Profit == 0)   return Color.FromHex("#4c4c4c");
                else if (this.Profit <= this.MinProfit) return Color.FromHex("#b30000");
                else return Color.Green;
            }
        }
        /// <summary>
        /// Returns one fixed gray whatever Progress holds.
        /// </summary>
        public Color ProgressColor
        {
            get
            {
                return Color.FromHex("#4c4c4c");
            }
        }
    }
    /// <summary>
    /// A list of TrackItem that also carries its structure's header fields, so one object is both
    /// the group and its items; subgroups nest through TrackSubStructs.
    /// </summary>
    public class TrackStructGroup : List<TrackItem>
    {
        public int TrackId { get; set; }
        public int StructId { get; set; }
        public string StructName { get; set; }
        public List<TrackStructGroup> TrackSubStructs { get; set; }
        public bool Enabled { get; set; }
        public string StructIndex { get; set; }
        /// <summary>
        /// False for both a null and an empty subgroup list.
        /// </summary>
        public bool HasTrackSubStructs => this.TrackSubStructs != null && this.TrackSubStructs.Count > 0;

        /// <summary>
        /// Light gray when disabled and white when enabled. MultiplyAlpha(0.8) scales the alpha, so
        /// an opaque color ends at 0.8 opacity.
        /// </summary>
        public Color BackgroundColor 
        {
            get
            {
                if (!this.Enabled)
                    return Color.FromHex("#e4e4e4").MultiplyAlpha(0.8d);
                else
                    return Color.White.MultiplyAlpha(0.8d);
            }
        }
        public Color TextColor
        {
            get
            {
                if (!this.Enabled)
                    return Color.FromHex("#8d8d8d");
                else
                    return Color.Black;
            }
        }
    }
    /// <summary>
    /// One node of a track's structure tree: child structures sit in TrackSubStructs and its own
    /// elements in Items, with the same header fields as TrackStructGroup.
    /// </summary>
    [DataContract]
    public class TrackStruct
    {
        [DataMember(Name = "TrackId")]
        public int TrackId { get; set; }
        [DataMember(Name = "StructId")]
        public int StructId { get; set; }
        [DataMember(Name = "StructName")]
        public string StructName { get; set; }
        [DataMember(Name = "TrackSubStructs")]
        public List<TrackStruct> TrackSubStructs { get; set; }
        [DataMember(Name = "Items")]
        public List<TrackItem> Items { get; set; }
        [DataMember(Name = "Enabled")]
        public bool Enabled { get; set; }
        [DataMember(Name = "StructIndex")]
        public string StructIndex { get; set; }
    }
    /// <summary>
    /// Groups Track entries under a CategoryName label, built on the project's CollectionBase.
    /// </summary>
    public class TrackGroup :  CollectionBase<Track>
    {
        public string CategoryName { get; set; }
    }
    /// <summary>
    /// One element of a track structure, for example a Course or a SubTrack, with its status,
    /// progress and user permissions, plus derived colors and flags.
    /// </summary>
    [DataContract]
    public class TrackItem
    {
        [DataMember(Name = "TrackId")]
        public int TrackId { get; set; }
        [DataMember(Name = "StructId")]
        public int StructId { get; set; }
        [DataMember(Name = "ElementId")]
        public int ElementId { get; set; }
        [DataMember(Name = "ElementName")]
        public string ElementName { get; set; }
        [DataMember(Name = "ElementType")]
        public TypeTrackElement ElementType { get; set; }
        [DataMember(Name = "ElementTypeName")]
        public string ElementTypeName { get; set; }
        [DataMember(Name = "StatusCode")]
        public int StatusCode { get; set; }
        [DataMember(Name = "StatusDescription")]
        public string StatusDescription { get; set; }
        [DataMember(Name = "Progress")]
        public double Progress { get; set; }
        [DataMember(Name = "Message")]
        public string Message { get; set; }
        [DataMember(Name = "IconUrl")]
        public string IconUrl { get; set; }
        /// <summary>
        /// A nested TrackSub whose structures hold further TrackItem entries, letting the tree
        /// recurse.
        /// </summary>
        [DataMember(Name = "SubTrack")]
        public TrackSub SubTrack { get; set; }
        [DataMember(Name = "Enabled")]
        public bool Enabled { get; set; }
        [DataMember(Name = "EnabledForUser")]
        public bool EnabledForUser { get; set; }
        [DataMember(Name = "StatusForUser")]
        public byte? StatusForUser { get; set; }
        [DataMember(Name = "AllowChangeEnroll")]
        public bool AllowChangeEnroll { get; set; }
        [DataMember(Name = "ElementsTrackItems")]
        public List<TrackItem> ElementsTrackItems { get; set; }
        [DataMember(Name = "Track")]
        public Track Track { get; set; }
        /// <summary>
        /// Uses the remote icon when IconUrl has text. Otherwise the string converts implicitly to
        /// a file ImageSource for ic_track_light.png.
        /// </summary>
        public ImageSource Icon => !string.IsNullOrEmpty(this.IconUrl) ? ImageUtility.Source(this.IconUrl) : (ImageSource)"ic_track_light.png";
        /// <summary>
        /// Gray only when the item is disabled, is not a SubTrack element, and its Track is not
        /// Approved or Reproved with a nonzero StatusCode. A disabled Course in an Approved track
        /// with StatusCode 2 stays white; with StatusCode 0 it turns gray. TextColor and Tint
        /// repeat this test, so all three must change together.
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                if (!this.Enabled && ElementType != TypeTrackElement.SubTrack && !((this.Track != null) && (this.Track.Status == TrackStatus.Approved || this.Track.Status == TrackStatus.Reproved) && this.StatusCode != 0))
                    return Color.FromHex("#e4e4e4");
                else
                    return Color.White;
            }
        }
        /// <summary>
        /// Gray text for the same disabled case as BackgroundColor, black otherwise.
        /// </summary>
        public Color TextColor
        {
            get
            {
                if (!this.Enabled && ElementType != TypeTrackElement.SubTrack && !((this.Track != null) && (this.Track.Status == TrackStatus.Approved || this.Track.Status == TrackStatus.Reproved) && this.StatusCode != 0))
                    return Color.FromHex("#8d8d8d");
                else
                    return Color.Black;
            }
        }
        /// <summary>
        /// Half-transparent gray overlay for the disabled case, transparent otherwise.
        /// </summary>
        public Color Tint
        {
            get
            {
                if (!this.Enabled && ElementType != TypeTrackElement.SubTrack && !((this.Track != null) && (this.Track.Status == TrackStatus.Approved || this.Track.Status == TrackStatus.Reproved) && this.StatusCode != 0))
                    return Color.Gray.MultiplyAlpha(0.5d);
                else
                    return Color.Transparent;
            }
        }
        /// <summary>
        /// Same formatting as TrackEnrollForChange.ProgressFormatted, for example 7.4 gives "  7%".
        /// </summary>
        public string ProgressFormatted => $"{this.Progress.ToString("N0")}%".PadLeft(4, ' ');
        /// <summary>
        /// The test uses the raw value, so 99.6 stays gray even though ProgressFormatted shows it
        /// as 100%.
        /// </summary>
        public Color ProgressColor
        {
            get
            {
                /*Conforme solicitado pelo designio, 
                 * caso o progresso seja 100 então 
                 * aparece na cor verde, caso contrário 
                 * fica em cinza para todos os casos, 
                 * não é mais necessário separar por cores 
                 * para imprimir de acordo com a situação
                 */
                if (this.Progress >= 100f) 
                    return Color.Green;
                else
                    return Color.FromHex("#dfdfdf");
            }
        }
        /// <summary>
        /// Follows the ProgressColor threshold: white text on green, black on the light gray.
        /// </summary>
        public  Color ProgressColorTextColor
        {
            get
            {
                if (this.Progress >= 100f)
                    return Color.White;
                else
                    return Color.Black;
            }
        }
        /// <summary>
        /// Builds a new FormattedString on each read: the localized Situation label with ": " in
        /// bold, then StatusDescription in normal weight.
        /// </summary>
        public FormattedString StatusDescriptionFormatted
        {
            get
            {
                var f = new FormattedString();
                f.Spans.Add(new Span() { Text = AppResource.Situation + ": ", FontAttributes = FontAttributes.Bold });
                f.Spans.Add(new Span() { Text = this.StatusDescription, FontAttributes = FontAttributes.None });
                return f;
            }
        }
        /// <summary>
        /// True only for a Course element the user is enabled for that allows changing enrollment
        /// and has any StatusForUser value, zero included; a null StatusForUser makes it false.
        /// </summary>
        public bool ChangeEnroll =>  this.EnabledForUser == true && this.StatusForUser != null && this.AllowChangeEnroll == true && this.ElementType == TypeTrackElement.Course;
        public bool ElementsTrackItemsIsVisible => this.ElementsTrackItems != null && this.ElementsTrackItems.Count > 0;
        /// <summary>
        /// Grows by 184 per child plus 10. Three children give 3 * 184 + 10 = 562 and null gives 0.
        /// An empty list gives 10 even though ElementsTrackItemsIsVisible is false.
        /// </summary>
        public int ElementsTrackItemsHeight => this.ElementsTrackItems != null ? (this.ElementsTrackItems.Count * 184) + 10 : 0;
    }
    /// <summary>
    /// A nested sub-track held by TrackItem.SubTrack, with its own TrackStruct list and a structure
    /// index string.
    /// </summary>
    [DataContract]
    public class TrackSub
    {
        [DataMember(Name = "TrackSubId")]
        public int TrackSubId { get; set; }
        [DataMember(Name = "TrackStruct")]
        public List<TrackStruct> TrackStruct { get; set; }
        [DataMember(Name = "StructIndex")]
        public string StructIndex { get; set; }
    }
}
