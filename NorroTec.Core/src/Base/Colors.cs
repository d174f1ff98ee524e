/*
 * Maps course enrollment status codes and track statuses to display colors, with a separate
 * enrollment palette for the dark theme chosen by Client.theme.
 */
using Xamarin.Forms;
using NorroTec.Core.Resource;

using NorroTec.Core;

namespace NorroTec.Core.Base
{
    public class Colors
    {
        private static InstancesController<Colors> ictrl = new InstancesController<Colors>();

        private static Colors instance;
        /// <summary>
        /// Unlike Client.GetInstance, the result is cached in instance, so the choice between
        /// ictrl.GetInstance() and a new Colors is made once per process.
        /// </summary>
        public static Colors GetInstance()
        {

            if (instance == null)
                instance = !ictrl.HasCustom() ? new Colors() : ictrl.GetInstance();

            return instance;
        }      

        [IoCConstructor]
        protected Colors()
        {
        }

        /// <summary>
        /// A null or empty code gives the pending color for the current theme. A code equal to the
        /// localized WaitingApproval text takes precedence over both palettes. Otherwise the code
        /// is looked up in the current theme's switch, and unknown codes get #000000.
        /// </summary>
        public virtual Color CourseEnrollmentStatusColor(string enrollmentStatusCode)
        {
           if (enrollmentStatusCode == null || string.IsNullOrEmpty(enrollmentStatusCode))
            {
                if (Client.theme == "dark")
                    return Color.FromHex("#996600");

                return Color.FromHex("#ffae00");
            }

            if (enrollmentStatusCode.Equals(AppResource.WaitingApproval))
                return Color.FromHex("#d600ff");

            // Both palettes group codes the same way: DO, NS and UN share one color, AP and RP
            // each have their own, and EX, NV, BL and X match the default.
            if (Client.theme == "dark")
            {
                switch (enrollmentStatusCode)
                {
                    case "DO": return Color.FromHex("#336699");//"Não iniciado",
                    case "NS": return Color.FromHex("#336699");//"Não iniciado",
                    case "AP": return Color.FromHex("#336600");//"Aprovado",
                    case "RP": return Color.FromHex("#CC0000");// "Reprovado",
                    case "EX": return Color.FromHex("#000000");//"Expirado",
                    case "NV": return Color.FromHex("#000000");//"Não liberado",
                    case "BL": return Color.FromHex("#000000");//"Bloqueado",
                    case "X": return Color.FromHex("#000000");// "Cancelado",
                    case "UN": return Color.FromHex("#336699");// "Inscrito",
                    default: return Color.FromHex("#000000");
                }

            }
            else
            {
                switch (enrollmentStatusCode)
                {
                    case "DO": return Color.FromHex("#4472C4");//"Não iniciado",
                    case "NS": return Color.FromHex("#4472C4");//"Não iniciado",
                    case "AP": return Color.FromHex("#70AD47");//"Aprovado",
                    case "RP": return Color.FromHex("#FF0000");// "Reprovado",
                    case "EX": return Color.FromHex("#000000");//"Expirado",
                    case "NV": return Color.FromHex("#000000");//"Não liberado",
                    case "BL": return Color.FromHex("#000000");//"Bloqueado",
                    case "X": return Color.FromHex("#000000");// "Cancelado",
                    case "UN": return Color.FromHex("#4472C4");// "Inscrito",
                    default: return Color.FromHex("#000000");
                }
            }
        }

        /// <summary>
        /// Independent of the theme. The three waiting statuses share one color, Expired and
        /// History share #000000, and any unlisted status gets the same color as Available.
        /// </summary>
        public virtual Color TrackStatusColor(Enum.TrackStatus status)
        {
            switch (status)
            {
                case Enum.TrackStatus.Enrolled:
                    return Color.FromHex("#4472C4");
                case Enum.TrackStatus.Approved:
                    return Color.FromHex("#70AD47");
                case Enum.TrackStatus.Reproved:
                    return Color.FromHex("#c44444");

                case Enum.TrackStatus.AwaitingApproval:
                    return Color.FromHex("#5b44c4");
                case Enum.TrackStatus.WaitingServiceReopen:
                    return Color.FromHex("#5b44c4");
                case Enum.TrackStatus.WaitingServiceCreateNew:
                    return Color.FromHex("#5b44c4");

                case Enum.TrackStatus.Canceled:
                    return Color.FromHex("#adadad");
                case Enum.TrackStatus.Expired:
                    return Color.FromHex("#000000");

                case Enum.TrackStatus.Available:
                    return Color.FromHex("#ffae00");

                case Enum.TrackStatus.History:
                    return Color.FromHex("#000000");

            }
            return Color.FromHex("#ffae00");

            

        }


    }
}
