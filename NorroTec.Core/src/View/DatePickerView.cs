/*
 * Builds one horizontal row from an optional left icon, an optional description label, a date
 * picker and an optional right icon. Text color and the layout options are forwarded to the
 * picker, so setting them places the picker inside the row rather than moving the whole view. The
 * left icon and the description share the leading slot: setting either one shows it and hides the
 * other, so whichever was set last is the one displayed.
 */
using Xamarin.Forms;

namespace NorroTec.Core.View
{
    public class DatePickerView : ContentView
    {
        public DatePickerNullable pkr;
        public Label lblDescription;
        public Image imgIconLeft;
        public Image imgIconRight;

        public int MaxLenght;
        public Color TextColor
        {
            get { return pkr.TextColor; }
            set { pkr.TextColor = value; }
        }

        public LayoutOptions HorizontalOptions
        {
            set { pkr.HorizontalOptions = value; }
            get { return pkr.HorizontalOptions; }
        }

        public LayoutOptions VerticalOptions
        {
            set { pkr.VerticalOptions = value; }
            get { return pkr.VerticalOptions; }
        }

        public string Description
        {
            get => lblDescription.Text;
            set { lblDescription.Text = value; lblDescription.IsVisible = true; imgIconLeft.IsVisible = false; }
        }

        public ImageSource IconLeft
        {
            get => imgIconLeft.Source;
            set { imgIconLeft.Source = value; imgIconLeft.IsVisible = true; lblDescription.IsVisible = false; }
        }

        public ImageSource IconRight
        {
            get => imgIconRight.Source;
            // A null source hides the right icon instead of leaving an empty image in the row.
            set { imgIconRight.IsVisible = value != null; imgIconRight.Source = value; }
        }

        public DatePickerView()
        {
            pkr = new DatePickerNullable() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };
            lblDescription = new Label() { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, IsVisible = false };
            imgIconLeft = new Image() { Aspect = Aspect.AspectFit, IsVisible = false };
            imgIconRight = new Image() { Aspect = Aspect.AspectFit, IsVisible = false };

            StackLayout sl = new StackLayout();
            sl.Orientation = StackOrientation.Horizontal;

            // Children are added left to right in display order, and the hidden ones take no space
            // until they are made visible.
            sl.Children.Add(imgIconLeft);
            sl.Children.Add(lblDescription);
            sl.Children.Add(pkr);
            sl.Children.Add(imgIconRight);

            this.Content = sl;
        }
    }
}
