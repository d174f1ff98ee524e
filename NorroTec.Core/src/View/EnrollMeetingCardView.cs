/*
 * Builds a meeting card from an EnrollMeeting. The card is a Grid whose background is the border
 * color, and its 1-unit padding and spacing let that color show through as lines between the
 * cells. A colored strip runs down the left edge, the subject, instructor and date fill the top
 * row, and the footer row holds Detail, Notes and map cells that react to taps. The card
 * constructor passes the meeting and an IEnrollMetting callback object down to the nested views. A
 * tap only dims the cell for a moment and then calls back into IEnrollMetting. StyleKit supplies
 * the colors and icon files the nested views read.
 */
using System;
using System.Threading.Tasks;
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using Xamarin.Forms;

namespace NorroTec.Core.View
{
    /// <summary>
    /// Inside this class, every StyleKit reference resolves to the nested StyleKit defined below,
    /// not to any outer type with that name.
    /// </summary>
    public class EnrollMeetingCardView : ContentView
    {
        public EnrollMeetingCardView(EnrollMeeting enrollMeeting, IEnrollMetting delegateEnrollMetting)
        {
            // Two rows (70 tall for details, 30 for the footer) and four columns: a 4-wide strip,
            // a star column that takes the leftover width, then 100 and 50. For example, on a
            // 360-wide card the star column gets 360 - 1 right padding - 4 - 100 - 50 - 3 gaps =
            // 202.
            Grid gridMain = new Grid
            {
                Padding = new Thickness(0, 1, 1, 1),
                RowSpacing = 1,
                ColumnSpacing = 1,
                BackgroundColor = StyleKit.CardBorderColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(70, GridUnitType.Absolute)},
                    new RowDefinition {Height = new GridLength(30, GridUnitType.Absolute)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(4, GridUnitType.Absolute)},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(100, GridUnitType.Absolute)},
                    new ColumnDefinition {Width = new GridLength(50, GridUnitType.Absolute)}
                }
            };

            // Children.Add(view, left, right, top, bottom) uses exclusive right and bottom bounds,
            // so the strip fills column 0 across both rows.
            gridMain.Children.Add(new EnrollMeetingCardStatusView(), 0, 1, 0, 2);
            // Spans columns 1 to 3 of row 0, so the details sit above all three footer cells.
            gridMain.Children.Add(new EnrollMeetingCardDetailsView(enrollMeeting), 1, 4, 0,1);
            // The string path converts implicitly to a FileImageSource. The cell receives the
            // Description, and a tap passes that text to ShowDetail.
            gridMain.Children.Add(new IconLabelView("ic_book.png", AppResource.Detail, enrollMeeting.Description, delegateEnrollMetting), 1, 1);
            gridMain.Children.Add(new IconLabelView("ic_notes.png",AppResource.Notes,enrollMeeting.Notes, delegateEnrollMetting), 2, 1);
            // When Address is null, column 3 of the footer gets no child and shows the grid's
            // border-colored background. OpenMap can then never be called from this card.
            if (enrollMeeting.Address != null) 
                gridMain.Children.Add(new ConfigIconView(enrollMeeting, delegateEnrollMetting), 3, 1);

            Content = gridMain;
        }

        /// <summary>
        /// Fills its grid cell with a single BoxView in the app customization's navigation bar
        /// color, so the left strip follows that theme color.
        /// </summary>
        public class EnrollMeetingCardStatusView : ContentView
        {
            public EnrollMeetingCardStatusView()
            {
                BoxView boxViewMain = new BoxView
                {
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill,
                    BackgroundColor = CustomizationApp.GetCustomization().NavigationBarBackgroundColor,
                };
                
                Content = boxViewMain;
            }
        }

        /// <summary>
        /// Top-row content on a white background, which covers the border color behind it.
        /// </summary>
        public class EnrollMeetingCardDetailsView : ContentView
        {
            public EnrollMeetingCardDetailsView(EnrollMeeting enrollMeeting)
            {
                BackgroundColor = Color.White;

                var lblSubject = new LabelCustom
                {
                    FormattedText = enrollMeeting.Subject, FontSize = 14,
                    MaxLines = 1, 
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = StyleKit.LightTextColor
                };

                // Hidden when there is no instructor text, so the date row moves up directly under
                // the subject instead of leaving an empty line.
                var lblInstructor = new LabelCustom
                {
                    FormattedText = enrollMeeting.InstructorDescription,
                    FontSize = 12,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = StyleKit.LightTextColor,
                    IsVisible = !string.IsNullOrEmpty(enrollMeeting.InstructorDescription)
                };

                StackLayout stackLayoutMain = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children =
                    {
                        lblSubject,
                        lblInstructor,
                        new EnrollMeetingDateTimeView(enrollMeeting)
                    }
                };

                Content = stackLayoutMain;
            }
        }

        /// <summary>
        /// Shows the meeting's LocalDate string next to the small calendar icon.
        /// </summary>
        public class EnrollMeetingDateTimeView : ContentView
        {
            public EnrollMeetingDateTimeView(EnrollMeeting enrollMeeting)
            {
                Style styleLabel = new Style(typeof(Label))
                {
                    Setters =
                    {
                        new Setter {Property = Label.FontSizeProperty, Value = 10},
                        new Setter {Property = Label.TextColorProperty, Value = StyleKit.MediumGrey},
                        new Setter {Property = VerticalOptionsProperty, Value = LayoutOptions.Center },
                    }
                };

                // Sets the icon to 12 by 12 and centers it vertically so it lines up with the date
                // text.
                Style styleImage = new Style(typeof(Image))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.HeightRequestProperty, Value = 12},
                        new Setter {Property = VisualElement.WidthRequestProperty, Value = 12},
                        new Setter {Property = VerticalOptionsProperty, Value = LayoutOptions.Center }
                    }
                };
                
                // Of the requested height of 20, the top padding takes 10, which separates the
                // date from the labels above it.
                StackLayout horizontalStackLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 20,
                    Padding = new Thickness(0, 10, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        new Image { Style = styleImage, Source = StyleKit.Icons.SmallCalendar },
                        new LabelCustom
                        {
                            LineBreakMode = LineBreakMode.TailTruncation,
                            Text = enrollMeeting.LocalDate,
                            FontSize = 12,
                            MaxLines = 2,
                            TextColor = StyleKit.MediumGrey
                        },
                    }
                };

                Content = horizontalStackLayout;
            }
        }

        /// <summary>
        /// One footer cell made of an icon and a bold caption. The caption uses the disabled gray
        /// when detailText is null or empty, but the tap still calls ShowDetail with whatever
        /// detailText holds, empty included.
        /// </summary>
        public class IconLabelView : ContentView
        {
            public IconLabelView(FileImageSource source, string text, string detailText, IEnrollMetting delegateEnrollMetting)
            {
                BackgroundColor = StyleKit.CardFooterBackgroundColor;
                
                // Only the caption color depends on detailText. The caption text itself is always
                // the resource string passed in.
                Label lblInfo = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Text = text,
                    FontSize = 12,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = string.IsNullOrEmpty(detailText) ? StyleKit.DisableTextColor : StyleKit.LightTextColor,
                };

                StackLayout stackLayoutDetail = new StackLayout
                {
                    Padding = new Thickness(5),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Children =
                    {
                        new Image
                        {
                            HeightRequest = 15,
                            WidthRequest = 15,
                            Source = source,
                            IsOpaque = string.IsNullOrEmpty(detailText),
                        },
                        lblInfo
                    }
                };

                var gr = new TapGestureRecognizer();
                // Lowers this cell to half opacity, waits 50 ms, restores it and then calls the
                // delegate. The callback therefore runs after the flash, and a second tap inside
                // those 50 ms starts a second handler that also calls back.
                gr.Tapped += async(sender, e) =>
                {
                    Opacity = 0.5;
                    await Task.Delay(50);
                    Opacity = 1;
                    delegateEnrollMetting.ShowDetail(detailText);
                };

                GestureRecognizers.Add(gr);

                Content = stackLayoutDetail;
            }
        }

        /// <summary>
        /// Footer cell that shows the map icon. The card adds it only for meetings that have an
        /// Address.
        /// </summary>
        public class ConfigIconView : ContentView
        {
            public ConfigIconView(EnrollMeeting enrollMeeting, IEnrollMetting delegateEnrollMetting)
            {
                BackgroundColor = StyleKit.CardFooterBackgroundColor;
                var gr = new TapGestureRecognizer();
                // Uses the same 50 ms dimming as IconLabelView and then hands the whole meeting to
                // OpenMap.
                gr.Tapped += async (sender, e) =>
                {
                    Opacity = 0.5;
                    await Task.Delay(50);
                    Opacity = 1;
                    delegateEnrollMetting.OpenMap(enrollMeeting);
                };

                GestureRecognizers.Add(gr);
                Image imageConfig = new Image { HeightRequest = 20, WidthRequest = 20, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Source  = StyleKit.Icons.Map };

                Content = imageConfig;
            }
        }

        /// <summary>
        /// Colors are hex RGB strings. The fields are public static and not readonly, so any code
        /// can reassign them, and views built afterwards pick up the new value.
        /// </summary>
        public static class StyleKit
        {
            public static Color MediumGrey = Color.FromHex("9F9F9F");
            public static Color CardBorderColor = Color.FromHex("E3E3E3");
            public static Color LightTextColor = Color.FromHex("383838");
            public static Color DisableTextColor = Color.FromHex("aeaeae");
            public static Color BarBackgroundColor = Color.FromHex("375587");
            public static Color CardFooterBackgroundColor = Color.FromHex("F6F6F6");

            public static class Status
            {
                public static Color CompletedColor = Color.FromHex("00A2D3");
                public static Color AlertColor = Color.FromHex("E74C3C");
                public static Color UnresolvedColor = Color.FromHex("C5C5C5");
            }

            /// <summary>
            /// Icon file names resolved as FileImageSource. The card itself uses only Map and
            /// SmallCalendar.
            /// </summary>
            public class Icons
            {
                public static FileImageSource Alert = new FileImageSource { File = "ic_alert.png" };
                public static FileImageSource Resume = new FileImageSource { File = "ic_resume.png" };
                public static FileImageSource Completed = new FileImageSource { File = "ic_completed.png" };
                public static FileImageSource Report = new FileImageSource { File = "ic_report.png" };
                public static FileImageSource Unresolved = new FileImageSource { File = "ic_unresolved.png" };
                
                public static FileImageSource Map = new FileImageSource { File = "ic_action_map_light.png" };
                public static FileImageSource SmallCalendar = new FileImageSource { File = "ic_calendarmini.png" };

                public static FileImageSource SmallClock = new FileImageSource { File = "ic_clockmini.png" };
            }
        }

        /// <summary>
        /// Callbacks the card's tappable cells use. ShowDetail receives the Description or Notes
        /// text, and OpenMap receives the meeting whose map cell was tapped.
        /// </summary>
        public interface IEnrollMetting
        {
            void ShowDetail(string text);
            void OpenMap(EnrollMeeting enrollMeeting);
        }
    }
}
