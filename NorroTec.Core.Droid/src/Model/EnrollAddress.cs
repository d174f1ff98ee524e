/*
 * Holds an enrollment address and builds two one-line display forms of it. IsError is derived from
 * ErrorMessage rather than stored.
 */
using NorroTec.Core.Enum;

namespace NorroTec.Core.Model
{
	public class EnrollAddress
	{
		public string Locale { get; set;}

		public string Address1 { get; set;}

		public string Address2 { get; set;}

		public string Address3 { get; set;}

		public string City { get; set;}

		public string State { get; set;}

		public string ZipCode { get; set;}

		public string Notes { get; set;}

		public string TimeZone { get; set;}

		public string ErrorMessage { get; set;}

		/// <summary>
		/// Any non-empty ErrorMessage marks the address as an error; null or "" means no error.
		/// </summary>
		public bool IsError => !string.IsNullOrEmpty(ErrorMessage);
		/// <summary>
		/// Joins only the non-empty parts. Address2 and Address3 get a leading space only when text
		/// already precedes them. City and State are each preceded by ", ", and ZipCode by " CEP ",
		/// whatever came before. Example: "Rua A", "10", "", "Recife", "PE", "50000" gives "Rua A
		/// 10, Recife, PE CEP 50000".
		/// </summary>
		public string Address
		{
			get
			{
				System.Text.StringBuilder aux = new System.Text.StringBuilder();

				if (!string.IsNullOrEmpty(Address1))
				{
					aux.Append(Address1);
				}

				if (!string.IsNullOrEmpty(Address2))
				{
					aux.Append(!string.IsNullOrEmpty(aux.ToString()) ? " " : "");
					aux.Append(Address2);
				}

				if (!string.IsNullOrEmpty(Address3))
				{
					aux.Append(!string.IsNullOrEmpty(aux.ToString()) ? " " : "");
					aux.Append(Address3);
				}

				if (!string.IsNullOrEmpty(City))
				{
					aux.Append(!string.IsNullOrEmpty(City) ? ", " : "");
					aux.Append(City);
				}

				if (!string.IsNullOrEmpty(State))
				{
					aux.Append(!string.IsNullOrEmpty(State) ? ", " : "");
					aux.Append(State);
				}

				if (!string.IsNullOrEmpty(ZipCode))
				{
					aux.Append(!string.IsNullOrEmpty(ZipCode) ? " CEP " : "");
					aux.Append(ZipCode);
				}

				return aux.ToString();
			}
		}
		/// <summary>
		/// Shorter form with only Address1, City and State, using the same ", " separators as
		/// Address.
		/// </summary>
		public string AddressLocation
		{
			get
			{
				System.Text.StringBuilder aux = new System.Text.StringBuilder();

				if (!string.IsNullOrEmpty(Address1))
				{
					aux.Append(Address1);
				}

				if (!string.IsNullOrEmpty(City))
				{
					aux.Append(!string.IsNullOrEmpty(City) ? ", " : "");
					aux.Append(City);
				}

				if (!string.IsNullOrEmpty(State))
				{
					aux.Append(!string.IsNullOrEmpty(State) ? ", " : "");
					aux.Append(State);
				}

				return aux.ToString();
			}
		}
	}
}
