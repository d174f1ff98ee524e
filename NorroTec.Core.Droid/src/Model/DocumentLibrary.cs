/*
 * Maps one library document record from serialized data and adds display helpers for a
 * Xamarin.Forms view. Flat fields carry the library, category and document identifiers side by
 * side, so one record tells which library and category the document belongs to. Two string members
 * act as write-side hooks: the serializer sets them, and their setters parse the text into the
 * typed Type and PublishDate properties. The remaining read-only members derive the icon image,
 * visibility flags and a formatted publish date from those fields.
 */
using System;
using System.Runtime.Serialization;
using NorroTec.Core.Enum;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using Xamarin.Forms;
using NorroTec.Core.Resource;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class DocumentLibrary
    {
		[DataMember(Name = "libraryId")]
		public int LibraryId { get; set; }

		[DataMember(Name = "libraryDescription")]
		public string LibraryDescription { get; set; }

		[DataMember(Name = "categoryId")]
		public int CategoryId { get; set; }

		[DataMember(Name = "categoryParentId")]
		public int? CategoryParentId { get; set; }

		[DataMember(Name = "categoryDescription")]
		public string CategoryDescription { get; set; }

		[DataMember(Name = "documentID")]
		public int DocumentID { get; set; }

		[DataMember(Name = "title")]
		public string Title { get; set; }

		[DataMember(Name = "keywords")]
		public string Keywords { get; set; }

		[DataMember(Name = "documentDescription")]
		public string DocumentDescription { get; set; }

		/// <summary>
		/// The setter converts the incoming text through Utility.ValEnum, passing TypeDocument.none
		/// as the third argument. The getter returns an empty string, so the parsed value lives
		/// only in Type.
		/// </summary>
		[DataMember(Name = "type")]
        public string TypeStr { get { return string.Empty; } set { Type = Utility.ValEnum<TypeDocument>(typeof(TypeDocument), value, TypeDocument.none); } }

        public TypeDocument Type { get; set; }

		[DataMember(Name = "docExt")]
		public string DocExt { get; set; }

		[DataMember(Name = "author")]
		public string Author { get; set; }

		[DataMember(Name = "mediaTitle")]
		public string MediaTitle { get; set; }

		[DataMember(Name = "compatible")]
		public bool Compatible { get; set; }

		[DataMember(Name = "mediaServerId")]
        public int MediaServerId { get; set; }

		/// <summary>
		/// DateTime.Parse uses the current culture and throws on null or unparseable text, so a bad
		/// "publishDate" value makes the record fail to deserialize. The getter returns an empty
		/// string.
		/// </summary>
		[DataMember(Name = "publishDate")]
        public string PublishDateStr { get { return string.Empty; } set { PublishDate = DateTime.Parse(value); } }

        public DateTime PublishDate { get; set; }

		[DataMember(Name = "libraryItemRead")]
        public bool LibraryItemRead { get; set; }

		[DataMember(Name = "libraryItemReadPercentage")]
        public double LibraryItemReadPercentage { get; set; }

        private string _iconURL;

		[DataMember(Name = "iconURL")]
        public string IconURL 
		{
		    get
		    {
		        return _iconURL;
		    }
		    set
		    {
		        _iconURL = value;
		    }
		}

		[DataMember(Name = "url")]
		public string Url { get; set; }

        /// <summary>
        /// Built again on every read. A new DataServer supplies the server,
        /// Utility.GetServerInstance turns it into a prefix, and IconURL is appended with no
        /// separator added between them.
        /// </summary>
        public ImageSource IconSource
        {
            get
            {
                return ImageUtility.Source($"{Utility.GetServerInstance(new DataServer().GetServer())}{IconURL}");
            }
        }

        public bool hasDocumentDescription => !string.IsNullOrEmpty(DocumentDescription);

		public bool hasKeywords => !string.IsNullOrEmpty(Keywords);

		public bool hasAuthor => !string.IsNullOrEmpty(Author);

		/// <summary>
		/// The format string comes from the app resources, so the pattern follows the resource for
		/// the active language.
		/// </summary>
		public string PublishDateFormated => PublishDate.ToString(AppResource.PublishDateFormated);

    }
}
