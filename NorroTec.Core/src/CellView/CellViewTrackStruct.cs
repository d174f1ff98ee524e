/*
 * Renders a TrackStructGroup as a fixed 65-unit row that shows its bound name on the left. When
 * the group has sub-structures, a chevron area on the right raises OnTrackStructClick. The layout
 * and its bindings are built once in the constructor and follow later context changes.
 */
using System;
using System.Threading.Tasks;
using NorroTec.Core.Font;
using NorroTec.Core.Model;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
    public class CellViewTrackStruct : ViewCell
    {
        /// <summary>
        /// Raised only from the chevron area, and only when a handler is attached and the context
        /// is a TrackStructGroup.
        /// </summary>
        public event EventHandler<TrackStructGroup> OnTrackStructClick;

        public CellViewTrackStruct()
        {
            this.Height = 65;

            var labGroupName = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10),
                FontSize = 16,
            };
            labGroupName.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
            labGroupName.SetBinding(Label.TextProperty, new Binding("StructName"));

            // Despite its name, this is a Label that draws a FontAwesome chevron glyph.
            var imgNextTrack = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = FontAwesome.GetAwesomeFont(),
                Text = FontAwesome.FAChevronRight,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            };

            var laySubTrack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 50,
                Children =
                {
                    imgNextTrack
                }
            };

            // Hiding the chevron area when HasTrackSubStructs is false also removes the only tap
            // target, so the event cannot fire for such groups.
            laySubTrack.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasTrackSubStructs"));

            var tapSubTrack = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            // The context is read at tap time. The chevron area dims to 0.5 for 50 ms as feedback,
            // then the event is raised with the group.
            tapSubTrack.Tapped += async (sender, e) =>
            {
                TrackStructGroup item;
                if (OnTrackStructClick != null)
                {
                    item = this.BindingContext as TrackStructGroup;
                    if (item != null)
                    {
                        laySubTrack.Opacity = 0.5;
                        await Task.Delay(50);
                        laySubTrack.Opacity = 1;
                        OnTrackStructClick(sender, item);
                    }
                }
            };
            laySubTrack.GestureRecognizers.Add(tapSubTrack);

            var stkGroupName = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 5, 0, 5),
                Padding = new Thickness(0),
                Children =
                {
                    labGroupName, laySubTrack,
                }
            };

            stkGroupName.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor"));

            // The View is assigned once here and is never rebuilt on context changes.
            this.View = stkGroupName;
        }
    }
}
