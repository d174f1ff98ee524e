/*
 * Shows a single bold, black, centred label bound to the item's Description. It has a 20-unit side
 * margin and asks for 80 units of height, used for plain informational rows.
 */
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
    public class CellViewGameficationInformation : ViewCell
    {
        public CellViewGameficationInformation()
        {
            this.View = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 5),
                HeightRequest = 80,
                FontSize = 16,
                TextColor = Xamarin.Forms.Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            }; this.View.SetBinding(Label.TextProperty, "Description");
        }
    }
}
