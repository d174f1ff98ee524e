/*
 * Lays out a fixed-height horizontal card with a square cover image on the left and a bold title
 * above a grey description on the right. The image source, title and description are bound to
 * IconSource, Title and Description on whatever binding context the view receives. Both the outer
 * stack and the view itself request a height of 111, which leaves room for the 80-unit image and
 * up to four lines of text.
 */
using Xamarin.Forms;
namespace NorroTec.Core.CellView
{
    public class CellViewLastLibraryCarouselTop : ContentView
    {

        public CellViewLastLibraryCarouselTop()
        {
            // AspectFill crops the image instead of letterboxing it, so any cover fills the whole
            // 80 by 80 square.
            var imageCover = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 80,
                WidthRequest = 80,
                Aspect = Aspect.AspectFill
            };

            imageCover.SetBinding(Image.SourceProperty, "IconSource");

            TapGestureRecognizer tapGestureImage = new TapGestureRecognizer();
            imageCover.GestureRecognizers.Add(tapGestureImage);

            var title = new Custom.LabelCustom
            {
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                MaxLines = 2
            };

            title.SetBinding(Label.TextProperty, "Title");

            TapGestureRecognizer tapGestureTitle = new TapGestureRecognizer();
            title.GestureRecognizers.Add(tapGestureTitle);

            // The description uses a fixed dark grey. The title keeps the default colour and
            // stands out through its bold weight.
            var desc = new Custom.LabelCustom
            {
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#484848"),
                MaxLines = 2
            };

            desc.SetBinding(Label.TextProperty, "Description");

            TapGestureRecognizer tapGestureDesc = new TapGestureRecognizer();
            desc.GestureRecognizers.Add(tapGestureDesc);

            // The image is centred in the 111-unit row, so its top sits about 15 units down. The
            // 10-unit top margin starts the text close to that edge, and FillAndExpand gives the
            // text all the width the image leaves.
            var labels = new StackLayout
            {
                Margin = new Thickness(0,10,0,0),
                Children = { title, desc },
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions =LayoutOptions.FillAndExpand
            };

            var stack = new StackLayout
            {
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 111,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10,0,10,0),
                Children = {imageCover, labels}
            };

            // The view requests the same height as its stack, so the card's height stays fixed
            // instead of being measured from the text.
            this.HeightRequest = 111;
            this.Content = stack;
        }
    }
}
