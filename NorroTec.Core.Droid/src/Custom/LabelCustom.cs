/*
 * A Label subclass that adds one bindable property, MaxLines.
 */
using Xamarin.Forms;

namespace NorroTec.Core.Custom
{
    public class LabelCustom : Label
    {
        public LabelCustom()
        {
        }

        /// <summary>
        /// When nothing sets MaxLines, it reads back as 1.
        /// </summary>
        public static readonly BindableProperty MaxLinesProperty = BindableProperty.Create(nameof(MaxLines), typeof(int), typeof(LabelCustom), 1);

        public int MaxLines
        {
            get { return (int)GetValue(MaxLinesProperty); }
            set { SetValue(MaxLinesProperty, value); }
        }
    }
}
