/*
 * Data contract for one document in a library, carrying its library, category and document fields
 * under lower-case serialized names. Two text members, type and publishDate, are converted in
 * their setters into TypeDocument and DateTime values, and their getters return empty strings. The
 * remaining members are derived for display: an icon built from the server address, presence flags
 * for optional texts and a formatted publish date.
 */
using System;
using System.Runtime.Serialization;
using Xamarin.Forms;
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using NorroTec.Core.Resource;
using NorroTec.Core.Data;
using Newtonsoft.Json;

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

        /// <summary>
        /// Nullable, so a document whose data has no parent category keeps null instead of 0.
        /// </summary>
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
        /// The setter converts the text through Utility.ValEnum with TypeDocument.none passed as
        /// the fallback; the getter always returns an empty string, so the value is read from Type.
        /// </summary>
        [DataMember(Name = "type")]
        public string TypeStr { get { return string.Empty; } set { this.Type = Utility.ValEnum<TypeDocument>(typeof(TypeDocument), value, TypeDocument.none); } }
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
        /// The setter parses the text with DateTime.Parse into PublishDate, so unparsable text
        /// throws during deserialization; the getter always returns an empty string.
        /// </summary>
        [DataMember(Name = "publishDate")]
        public string PublishDateStr { get { return string.Empty; } set { this.PublishDate = DateTime.Parse(value); } }
        public DateTime PublishDate { get; set; }

        [DataMember(Name = "libraryItemRead")]
        public bool LibraryItemRead { get; set; }

        [DataMember(Name = "libraryItemReadPercentage")]
        public double LibraryItemReadPercentage { get; set; }

        string _iconURL;
        [DataMember(Name = "iconURL")]
        public string IconURL { get { return _iconURL; } set { _iconURL = value; } }

        [DataMember(Name = "url")]
        public string Url { get; set; }

        /// <summary>
        /// Built on each read from a new DataServer's server address with IconURL appended
        /// directly, no "/" inserted.
        /// </summary>
        public ImageSource IconSource => ImageUtility.Source($"{Utility.GetServerInstance(new DataServer().GetServer(), false, false)}{ IconURL }");

        /// <summary>
        /// Each of these three flags is true only when its text is neither null nor empty.
        /// </summary>
        public bool hasDocumentDescription => !string.IsNullOrEmpty(DocumentDescription);
        public bool hasKeywords => !string.IsNullOrEmpty(Keywords);
        public bool hasAuthor => !string.IsNullOrEmpty(Author);

        /// <summary>
        /// Formats PublishDate with the pattern held in the PublishDateFormated resource.
        /// </summary>
        public string PublishDateFormated => PublishDate.ToString(AppResource.PublishDateFormated);
    }
}
