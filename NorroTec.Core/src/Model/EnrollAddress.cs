/*
 * Same fields and text formatting as ClassAddress, for an enrollment's location; IsError is true
 * whenever ErrorMessage is non-empty.
 */
using System.Text;

namespace NorroTec.Core.Model
{
    public class EnrollAddress
    {
        public string Locale { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Notes { get; set; }
        public string TimeZone { get; set; }
        public string ErrorMessage { get; set; }
        public bool IsError { get { return !string.IsNullOrEmpty(this.ErrorMessage); } }
        /// <summary>
        /// Address lines are joined with spaces, City and State each follow ", ", and ZipCode
        /// follows " CEP "; empty parts are skipped with their separator, e.g. "Rua A 10, X, SP CEP
        /// 01000".
        /// </summary>
        public string Address
        {
            get
            {
                var sb = new StringBuilder();
                if (!string.IsNullOrEmpty(this.Address1)) { sb.Append(this.Address1); }
                if (!string.IsNullOrEmpty(this.Address2)) { sb.Append(!string.IsNullOrEmpty(sb.ToString()) ? " " : "").Append(this.Address2); }
                if (!string.IsNullOrEmpty(this.Address3)) { sb.Append(!string.IsNullOrEmpty(sb.ToString()) ? " " : "").Append(this.Address3); }
                // City.Length is always positive after the emptiness check, so ", " precedes City
                // even when no address line was written.
                if (!string.IsNullOrEmpty(this.City)) { sb.Append(this.City.Length > 0 ? ", " : "").Append(this.City); }
                if (!string.IsNullOrEmpty(this.State)) { sb.Append(this.State.Length > 0 ? ", " : "").Append(this.State); }
                if (!string.IsNullOrEmpty(this.ZipCode)) { sb.Append(this.ZipCode.Length > 0 ? " CEP " : "").Append(this.ZipCode); }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Uses only Address1, City and State, e.g. "Rua A, X, SP".
        /// </summary>
        public string AddressLocation
        {
            get
            {
                var sb = new StringBuilder();
                if (!string.IsNullOrEmpty(this.Address1)) { sb.Append(this.Address1); }
                if (!string.IsNullOrEmpty(this.City)) { sb.Append(this.City.Length > 0 ? ", " : "").Append(this.City); }
                if (!string.IsNullOrEmpty(this.State)) { sb.Append(this.State.Length > 0 ? ", " : "").Append(this.State); }
                return sb.ToString();
            }
        }
    }
}
