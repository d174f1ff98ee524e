/*
 * A ProgressBar subclass with no members beyond an empty constructor.
 */
using Xamarin.Forms;

namespace NorroTec.Core.Custom
{
    public class ProgressBarCustom : ProgressBar
    {
        public ProgressBarCustom()
        {
        }
    }
}
