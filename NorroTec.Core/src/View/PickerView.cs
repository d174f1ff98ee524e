/*
 * Lays out a horizontal row of a left icon, a description label, a picker and a right icon, and
 * the public properties forward to these children. The description and the left icon share one
 * slot: setting either one shows it and hides the other, so the last one set wins. Both start
 * hidden, as does the right icon, which is shown only while its source is not null.
 */
using Xamarin.Forms;

namespace NorroTec.Core.View
{
    public class PickerView : ContentView
    {
        public Picker pkr;
        public Label lblDescription;

        public Xamarin.Forms.Color TextColor
        {
            get { return pkr.TextColor; }
            set { pkr.TextColor = value; }
        }

        /// <summary>
        /// These hide the ContentView properties of the same names: through a PickerView reference
        /// they change the picker's options, while the view itself keeps its own.
        /// </summary>
        public Xamarin.Forms.LayoutOptions HorizontalOptions
        {
            get { return pkr.HorizontalOptions; }
            set { pkr.HorizontalOptions = value; }
        }

        public Xamarin.Forms.LayoutOptions VerticalOptions
        {
            get { return pkr.VerticalOptions; }
            set { pkr.VerticalOptions = value; }
        }

        public string Description
        {
            get
            {
                return lblDescription.Text;
            }
            set
            {
                lblDescription.Text = value;
                lblDescription.IsVisible = true;
                imgIconLeft.IsVisible = false;

            }
        }

        public Image imgIconLeft;
        public ImageSource IconLeft
        {
            get
            {
                return imgIconLeft.Source;
            }
            set
            {
                imgIconLeft.Source = value;
                imgIconLeft.IsVisible = true;
                lblDescription.IsVisible = false;
            }
        }

        public Image imgIconRight;
        public ImageSource IconRight
        {
            get
            {
                return imgIconRight.Source;
            }
            set
            {
                // Visibility follows the value, so assigning null hides the image.
                imgIconRight.IsVisible = !(value is null);
                imgIconRight.Source = value;
            }
        }

        public int MaxLenght;

        public PickerView()
        {
            // Only the picker expands horizontally, so it takes the width left over by the icons
            // and the label.
            pkr = new Picker { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = Xamarin.Forms.LayoutOptions.Start };
            lblDescription = new Label { HorizontalOptions = Xamarin.Forms.LayoutOptions.Start, VerticalOptions = Xamarin.Forms.LayoutOptions.Start, IsVisible = false };
            imgIconLeft = new Image() { Aspect = Aspect.AspectFit, IsVisible = false };
            imgIconRight = new Image() { Aspect = Aspect.AspectFit, IsVisible = false };
            var layoutBase = new StackLayout() { Orientation = Xamarin.Forms.StackOrientation.Horizontal };
            layoutBase.Children.Add(imgIconLeft);
            layoutBase.Children.Add(lblDescription);
            layoutBase.Children.Add(pkr);
            layoutBase.Children.Add(imgIconRight);
            Content = layoutBase;
        }
    }
}
