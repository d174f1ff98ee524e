/*
 * Plain result of an enrollment call: the enrollment id, or an error flag with its message.
 */
using NorroTec.Core.Enum;

namespace NorroTec.Core.Model
{
	public class Enroll
	{
		public int EnrollID { get; set;}

		public bool IsError { get; set;}

		public string ErrorMessage { get; set;}
	}
}
