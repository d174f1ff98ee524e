/*
 * Target URL and parameters for an enrollment, with IsError true whenever ErrorMessage is
 * non-empty.
 */
using NorroTec.Core.Enum;

namespace NorroTec.Core.Model
{
	public class EnrollUrl
	{
		public string Url { get; set;}

		public string Params { get; set;}

		public string ErrorMessage { get; set;}

        public bool IsError => !string.IsNullOrEmpty(ErrorMessage);
    }
}
