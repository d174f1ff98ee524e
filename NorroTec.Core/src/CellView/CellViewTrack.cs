/*
 * Renders one Track as a list cell with three parts: an info row (round icon, name and an optional
 * certificate badge), a two-part footer for detail and status, and a coloured side strip. Taps on
 * the badge or the detail area raise OnCertificate or OnTrackClick with the bound Track, but only
 * when that event has a subscriber. Whenever the binding changes, the icon is fetched again from
 * the configured server. A result that arrives after the cell has been rebound to a different
 * Track is dropped, so recycled cells do not show the wrong icon.
 */
using System;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Data;
using NorroTec.Core.Font;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
    public class CellViewTrack : ViewCell
    {
        /// <summary>
        /// Both events pass the Track that was bound when the tap happened; the sender is the
        /// tapped view, not the cell.
        /// </summary>
        public event EventHandler<Track> OnTrackClick;
        public event EventHandler<Track> OnCertificate;

        /// <summary>
        /// Protected so a subclass overriding LoadImages can set the icon source itself.
        /// </summary>
        protected CachedImage imgIcon;

        public CellViewTrack()
        {
            imgIcon = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 60,
                WidthRequest = 60,
                LoadingPlaceholder = "ic_track_light.png",
                ErrorPlaceholder = "ic_track_light.png",
                DownsampleToViewSize = true,
                Aspect = Aspect.AspectFit,
                Transformations =
                    {
                        new RoundedTransformation
                        {
                            // A radius equal to the 60×60 size makes the rounded transformation
                            // produce a circular icon.
                            Radius = 60
                        }
                    },
                Margin = new Thickness(5, 0, 0, 0),
            };

            LabelCustom lblTrackName = new LabelCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 5, 0),
                TextColor = Color.Black,
                MaxLines = 2
            };
            lblTrackName.SetBinding(Label.TextProperty, "TrackName");

            // Fixed at 80 wide so the name label, which fills and expands, takes the remaining
            // width of the info row.
            StackLayout layCertificate = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                MinimumWidthRequest = 80,
                WidthRequest = 80,
                Children =
                {
                    new FontAwesomeLabel
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.FromHex("#daa520"),
                        Text = Font.FontAwesome.FACertificate
                    },
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                        TextColor = Color.FromHex("#323232"),
                        Text = AppResource.CertificateAvailable
                    }
                }
            };
            // The badge is shown only when the bound Track's AllowCertificate is true.
            layCertificate.SetBinding(VisualElement.IsVisibleProperty, "AllowCertificate");
            var certificateTap = new TapGestureRecognizer();
            // The Track is captured before the 50 ms opacity flash, so the event still reports the
            // tapped item even if the cell is rebound during the delay.
            certificateTap.Tapped += async (sender, e) =>
            {
                if (OnCertificate != null)
                {
                    if (BindingContext is Track item)
                    {
                        layCertificate.Opacity = 0.5;
                        await Task.Delay(50);
                        layCertificate.Opacity = 1;
                        OnCertificate.Invoke(sender, item);
                    }
                }
            };
            layCertificate.GestureRecognizers.Add(certificateTap);

            StackLayout layInfo = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White,
                Children =
                {
                    imgIcon,
                    lblTrackName,
                    layCertificate
                }
            };

            Label lblStatus = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            lblStatus.SetBinding(Label.TextProperty, "StatusDescription");
            // Text and colour both come from the Track, so the status text and the side strip
            // share StatusColor.
            lblStatus.SetBinding(Label.TextColorProperty, "StatusColor");

            StackLayout layStatus = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("f7f7f7"),
                Children =
                {
                    lblStatus
                }
            };

            Label lblButton = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResource.Detail,
                TextColor = Color.Black
            };

            StackLayout layDetail = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("f7f7f7"),
                Children =
                {
                    lblButton
                }
            };
            // Same flash-then-raise pattern as the certificate tap; nothing happens without a
            // subscriber or a Track binding.
            var detailTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            detailTap.Tapped += async (sender, e) =>
            {
                if (OnTrackClick != null)
                {
                    if (BindingContext is Track item)
                    {
                        layDetail.Opacity = 0.5;
                        await Task.Delay(50);
                        layDetail.Opacity = 1;
                        OnTrackClick.Invoke(sender, item);
                    }
                }
            };
            layDetail.GestureRecognizers.Add(detailTap);

            BoxView boxView = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The thin first column becomes a status-coloured strip running down the left edge of
            // the card.
            boxView.SetBinding(VisualElement.BackgroundColorProperty, "StatusColor");

            // Row heights are absolute, so each cell is 75 + 35 + 1 spacing + 10 padding = 121
            // units tall whatever its content. The grey background shows through the 1-unit
            // spacing as divider lines.
            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 5),
                ColumnSpacing = 1,
                RowSpacing = 1,
                BackgroundColor = Color.FromHex("dadada"),

                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(75, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(35, GridUnitType.Absolute) }
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)
                    },
                    new ColumnDefinition { Width =
                    new GridLength(1, GridUnitType.Star) }
                }
            };

            // Strip at column 0 spanning both rows; info row across columns 1–2; detail under
            // column 1 and status under column 2.
            grid.Children.Add(boxView, 0, 0);
            grid.Children.Add(layInfo, 1, 0);
            grid.Children.Add(layDetail, 1, 1);
            grid.Children.Add(layStatus, 2, 1);

            Grid.SetColumnSpan(layInfo, 2);
            Grid.SetRowSpan(boxView, 2);

            View = grid;
        }

        /// <summary>
        /// Runs on every bind, including when a recycled cell gets a new Track, so the icon is
        /// reloaded each time.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            LoadImages();
        }

        /// <summary>
        /// Does nothing unless the BindingContext is a Track; a null or other context leaves the
        /// previous icon in place.
        /// </summary>
        protected virtual void LoadImages()
        {
            if (BindingContext is Track item)
            {
                // Runs the async fetch on the main thread so the imgIcon.Source assignment happens
                // on the UI thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The server is looked up on every load, so a change of server affects icons
                    // loaded afterwards.
                    Server server = new DataServer().GetServer();
                    // {0} is the server instance base URL and {1} the track id.
                    ImageSource isImage = await ImageUtility.SourceAsync(string.Format("{0}/Web/Lms/Track/GetIcon.ashx?i={1}&t=2", Utility.GetServerInstance(server, false, true), item.TrackId));
                    // While the fetch was awaited the cell may have been rebound; applying this
                    // result then would put the old track's icon on the new row.
                    if (!ReferenceEquals(BindingContext, item))
                        return;
                    // A null result falls back to the same file as the loading and error
                    // placeholders, via the implicit string-to-ImageSource conversion.
                    imgIcon.Source = isImage ?? "ic_track_light.png";
                });
            }
        }
    }
}
