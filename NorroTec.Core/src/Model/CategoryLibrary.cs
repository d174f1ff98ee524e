/*
 * Data contract for a library category read from serialized data, with an icon resolved from the
 * server address or a bundled default.
 */
using Newtonsoft.Json;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using System.Runtime.Serialization;
using Xamarin.Forms;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class CategoryLibrary
    {
        [DataMember(Name = "CategoryId")]
        public int CategoryId { get; set; }

        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "ShowIcon")]
        public bool ShowIcon { get; set; }

        string _UrlImage;
        [DataMember(Name = "UrlImage")]
        public string UrlImage { get { return _UrlImage; } set { _UrlImage = value; } }

        public ImageSource Icon { get; set; }

        /// <summary>
        /// Unlike the course icons, UrlImage is appended directly to the server instance with no
        /// "/" inserted, and the third GetServerInstance argument is false here. With no URL the
        /// bundled category image is used through the implicit string-to-ImageSource conversion.
        /// </summary>
        private void SetIcon()
        {
            if(!string.IsNullOrEmpty(UrlImage))
            {
                DataServer ds = new DataServer();
                Icon = ImageUtility.Source(Utility.GetServerInstance(ds.GetServer(), false, false) + UrlImage);
            }
            else
            {
                Icon = "ic_category.png";
            }
        }
    }
}
