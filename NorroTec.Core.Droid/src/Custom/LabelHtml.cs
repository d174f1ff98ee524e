using Xamarin.Forms;

namespace NorroTec.Core.Custom
{
    /// <summary>
    /// Label whose text is shown as HTML with clickable links (see the platform renderer).
    /// </summary>
    public class LabelHtml : Label
    {
        public LabelHtml()
        {
        }
    }
}
