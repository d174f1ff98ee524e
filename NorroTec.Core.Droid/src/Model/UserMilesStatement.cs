/*
 * Data contract for one miles statement entry; the serialized objectType and date strings are
 * converted on assignment into an image and DateTime values. Computed properties then decide
 * whether the expiration date is shown, color it against today, and give a sort key.
 */
using Newtonsoft.Json;
using NorroTec.Core.Base;
using NorroTec.Core.Resource;
using System;
using System.Runtime.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NorroTec.Core.Model {
    [DataContract]
    public class UserMilesStatement {
        [DataMember(Name = "milesStatementID")]
        public int MilesStatementID { get; set; }
        /// <summary>
        /// The setter only converts the type code into ObjectTypeImage through
        /// Utility.GetMilesTypeImage; reading the property back always yields 0.
        /// </summary>
        [DataMember(Name = "objectType")]
        public int ObjectType {
            get { return 0; }
            set { ObjectTypeImage = Utility.GetMilesTypeImage(value); }
        }
        [DataMember(Name = "objectTypeDescription")]
        public string ObjectTypeDescription { get; set; }
        public ImageSource ObjectTypeImage { get; set; }
        [DataMember(Name = "objectDescription")]
        public string ObjectDescription { get; set; }
        [DataMember(Name = "milesScore")]
        public int MilesScore { get; set; }
        [DataMember(Name = "expirationDate")]
        public string ExpirationDateStr {
            get { return string.Empty; }
            // Null or empty text becomes DateTime.MinValue, which ExpirationVisible treats as no
            // date, as it does DateTime.MaxValue.
            set { ExpirationDate = string.IsNullOrEmpty(value) ? DateTime.MinValue : DateTime.Parse(value); }
        }
        public DateTime ExpirationDate { get; set; }
        [DataMember(Name = "createdDate")]
        public string CreatedDateStr {
            get { return string.Empty; }
            set { CreatedDate = string.IsNullOrEmpty(value) ? DateTime.MinValue : DateTime.Parse(value); }
        }
        public DateTime CreatedDate { get; set; }
        public bool ExpirationVisible {
            get {
                return (ExpirationDate.Date != DateTime.MinValue.Date &&
                        ExpirationDate.Date != DateTime.MaxValue.Date);
            }
        }
        public Color ExpirationDateColor {
            get { return ExpirationDate >= DateTime.Now.Date ? Color.Green : Color.Red; }
        }
        public long ExpirationDateOrder {
            get {
                // Tick distance from today's date; a past date gets long.MaxValue added, so
                // yesterday (-864000000000) sorts after every future date, while today gives 0 and
                // sorts first.
                long result = ExpirationDate.Date.Ticks - DateTime.Now.Date.Ticks;
                return result < 0 ? result + long.MaxValue : result;
            }
        }
    }
}
