/*
 * Builds a tappable assessment card. A thin colored status strip runs down the left side. A white
 * details panel shows a course icon, the course short name, the class description and a user name.
 * A date line sits underneath. The outer card exposes bindable properties, and its constructor
 * binds each nested view's matching property to them with the card as binding source, so setting a
 * value on the card reaches the inner controls. Tapping the details panel dims it briefly and then
 * raises OnClick. StyleKit holds the shared colors and image file sources that the card and other
 * code can use.
 */
using System;
using NorroTec.Core.Custom;
using Xamarin.Forms;

namespace NorroTec.Core.View
{
    /// <summary>
    /// Outer card that owns the bindable values, the grid layout and the click event; the nested
    /// view classes only render what it forwards to them.
    /// </summary>
    public class AssessmentCardView : ContentView
    {
        
        /// <summary>
        /// Each property registered here defaults to an empty string (or null/white for the image
        /// and color) and is two-way. The inner bindings created in the constructor read from
        /// these, so an unset property shows as blank rather than throwing.
        /// </summary>
        public static readonly BindableProperty CourseShortNameProperty = BindableProperty.Create("CourseShortName",
            typeof(string), typeof(AssessmentCardView), "", BindingMode.TwoWay);

        public static readonly BindableProperty CourseIconProperty = BindableProperty.Create("CourseIcon",
            typeof(ImageSource), typeof(AssessmentCardView), null, BindingMode.TwoWay);

        public static readonly BindableProperty ClassDescriptionProperty = BindableProperty.Create("ClassDescription",
            typeof(string), typeof(AssessmentCardView), "", BindingMode.TwoWay);

        public static readonly BindableProperty UserNameProperty = BindableProperty.Create("UserName",
            typeof(string), typeof(AssessmentCardView), "", BindingMode.TwoWay);

        /// <summary>
        /// Defaults to white, so a card whose status is never set shows a white strip.
        /// </summary>
        public static readonly BindableProperty StatusColorProperty = BindableProperty.Create("StatusColor",
            typeof(Color), typeof(AssessmentCardView), Color.White, BindingMode.TwoWay);

        public static readonly BindableProperty DateFormattedProperty = BindableProperty.Create("DateFormatted",
            typeof(string), typeof(EnrollClassCardView), "", BindingMode.TwoWay);

        /// <summary>
        /// Raised only by taps on the details panel, after the short opacity flash; it is null when
        /// nobody has subscribed, which the invoke guards against.
        /// </summary>
        public event EventHandler OnClick;

        public string CourseShortName
        {
            get => (string) GetValue(CourseShortNameProperty);
            set => SetValue(CourseShortNameProperty, value);
        }

        public ImageSource CourseIcon
        {
            get => (ImageSource) GetValue(CourseIconProperty);
            set => SetValue(CourseIconProperty, value);
        }

        public string ClassDescription
        {
            get => (string) GetValue(ClassDescriptionProperty);
            set => SetValue(ClassDescriptionProperty, value);
        }

        public string UserName
        {
            get => (string) GetValue(UserNameProperty);
            set => SetValue(UserNameProperty, value);
        }

        public Color StatusColor
        {
            get => (Color) GetValue(StatusColorProperty);
            set => SetValue(StatusColorProperty, value);
        }

        public string DateFormatted
        {
            get => (string) GetValue(DateFormattedProperty);
            set => SetValue(DateFormattedProperty, value);
        }

        /// <summary>
        /// Wires the whole card at construction time, because every inner binding needs a reference
        /// to this instance as its source.
        /// </summary>
        public AssessmentCardView()
        {
            Padding = new Thickness(10, 5, 10, 5);
            // The grid's background is the border color and its cells are separated by 1-unit
            // spacing and padding, so those gaps show through as thin border lines around the
            // white panels. Rows are 85 and 25 high; column 0 is a fixed 4-unit strip and column 1
            // takes the remaining width.
            var content = new Grid
            {
                Padding = new Thickness(0, 1, 1, 1),
                RowSpacing = 1,
                ColumnSpacing = 1,
                BackgroundColor = StyleKit.CardBorderColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(85)},
                    new RowDefinition {Height = new GridLength(25)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(4)},
                    new ColumnDefinition {Width = GridLength.Star}
                }
            };

            // The status strip is added at columns 0..1 and rows 0..2 (end-exclusive). It spans
            // both rows, making it 85 + 1 + 25 = 111 units tall beside the details and date.
            var statusColorView = new AssessmentCardStatusColorView();
            statusColorView.SetBinding(AssessmentCardStatusColorView.StatusColorProperty,
                new Binding("StatusColor", source: this));
            content.Children.Add(
                statusColorView, 0, 1, 0, 2);


            // The details panel's properties are bound one by one to the card's properties of the
            // same name. A property left out here would keep the inner view's own default and
            // never update.
            var assessmentCardDetailsView = new AssessmentCardDetailsView();
            assessmentCardDetailsView.SetBinding(AssessmentCardDetailsView.CourseIconProperty,
                new Binding("CourseIcon", source: this));
            assessmentCardDetailsView.SetBinding(AssessmentCardDetailsView.CourseShortNameProperty,
                new Binding("CourseShortName", BindingMode.TwoWay, source: this));
            assessmentCardDetailsView.SetBinding(AssessmentCardDetailsView.ClassDescriptionProperty,
                new Binding("ClassDescription", BindingMode.TwoWay, source: this));
            assessmentCardDetailsView.SetBinding(AssessmentCardDetailsView.UserNameProperty,
                new Binding("UserName", BindingMode.TwoWay, source: this));
            content.Children.Add(
                assessmentCardDetailsView,
                1, 4, 0, 1);

            // The date label has no background of its own; the grid cell behind it shows the
            // border color.
            var dateFormattedLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                TextColor = Color.Black,
                FontSize = 12
            };
            // The label text follows the card's DateFormatted value.
            dateFormattedLabel.SetBinding(Label.TextProperty, new Binding ("DateFormatted", BindingMode.TwoWay, source: this));

            // The date label is wrapped in a horizontal stack so it gets 15 units of side padding,
            // and the stack is placed in the second row.
            content.Children.Add(new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15,0,15,0),
                Children =
                {
                    dateFormattedLabel
                }
            },1    ,4,1,2);

            // The recognizer is attached to the details panel alone, so taps on the status strip
            // or the date row do not raise OnClick.
            var tapGestureRecognizerSelect = new TapGestureRecognizer();
            tapGestureRecognizerSelect.Tapped += async (sender, e) =>
            {
                // Gives visual feedback: the panel drops to half opacity, waits 50 ms, returns to
                // full opacity, and only then notifies subscribers, so handlers run after the
                // flash ends.
                assessmentCardDetailsView.Opacity = 0.5;
                await System.Threading.Tasks.Task.Delay(50);
                assessmentCardDetailsView.Opacity = 1;
                OnClick?.Invoke(this, EventArgs.Empty);
            };
            assessmentCardDetailsView.GestureRecognizers.Add(tapGestureRecognizerSelect);
            // Content is assigned last, after all children and bindings are set up.
            Content = content;
        }

        /// <summary>
        /// A plain colored block whose only job is to display StatusColor, which the outer card
        /// binds to its own StatusColor.
        /// </summary>
        public class AssessmentCardStatusColorView : ContentView
        {
            public static readonly BindableProperty StatusColorProperty = BindableProperty.Create("StatusColor",
                typeof(Color), typeof(AssessmentCardStatusColorView), Color.White, BindingMode.TwoWay);

            public Color StatusColor
            {
                get => (Color)GetValue(StatusColorProperty);
                set => SetValue(StatusColorProperty, value);
            }

            public AssessmentCardStatusColorView()
            {
                var statusColor = new BoxView
                {
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill,
                };
                // The BoxView background tracks this view's StatusColor, so a color change on the
                // card passes through two bindings to reach the screen.
                statusColor.SetBinding(BoxView.BackgroundColorProperty, new Binding ("StatusColor", source: this));

                Content = statusColor;
            }
        }

        /// <summary>
        /// Renders the icon and three text lines; it holds no logic beyond binding its own
        /// properties to its child controls.
        /// </summary>
        public class AssessmentCardDetailsView : ContentView
        {
            public static readonly BindableProperty CourseShortNameProperty = BindableProperty.Create("CourseShortName",
                typeof(string), typeof(AssessmentCardDetailsView), "", BindingMode.TwoWay);

            public static readonly BindableProperty CourseIconProperty = BindableProperty.Create("CourseIcon",
                typeof(ImageSource), typeof(AssessmentCardDetailsView), null, BindingMode.TwoWay);

            public static readonly BindableProperty UserNameProperty = BindableProperty.Create("UserName",
                typeof(string), typeof(AssessmentCardDetailsView), "", BindingMode.TwoWay);

            public static readonly BindableProperty ClassDescriptionProperty = BindableProperty.Create("ClassDescription",
                typeof(string), typeof(AssessmentCardDetailsView), "", BindingMode.TwoWay);

        public string CourseShortName
            {
                get => (string) GetValue(CourseShortNameProperty);
                set => SetValue(CourseShortNameProperty, value);
            }

            public ImageSource CourseIcon
            {
                get => (ImageSource) GetValue(CourseIconProperty);
                set => SetValue(CourseIconProperty, value);
            }

            public string UserName
            {
                get => (string) GetValue(UserNameProperty);
                set => SetValue(UserNameProperty, value);
            }

            public string ClassDescription
            {
                get => (string) GetValue(ClassDescriptionProperty);
                set => SetValue(ClassDescriptionProperty, value);
            }

            /// <summary>
            /// Sets a white background so the panel covers the border color of the grid cell
            /// beneath it.
            /// </summary>
            public AssessmentCardDetailsView()
            {
                BackgroundColor = Color.White;

                // The icon is fixed at 44 by 44 and uses AspectFill, so images that are not square
                // are cropped rather than stretched.
                var imageIcon = new Image
                {
                    HeightRequest = 44,
                    WidthRequest = 44,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFill,
                };
                imageIcon.SetBinding(Image.SourceProperty, new Binding("CourseIcon", source: this));

                // The course name and user name use LabelCustom with MaxLines set to 2, which
                // keeps long values from growing the fixed 85-unit row. The class description uses
                // a plain Label with no such setting.
                var courseName = new LabelCustom
                {
                    MaxLines = 2,
                    FontSize = 14,
                    TextColor = StyleKit.LightTextColor,
                    FontAttributes = FontAttributes.Bold,
                };
                courseName.SetBinding(Label.FormattedTextProperty, new Binding ("CourseShortName", BindingMode.TwoWay, source: this));

                var classDescription = new Label
                {
                    FontSize = 12,
                    TextColor = StyleKit.LightTextColor
                };
                classDescription.SetBinding(Label.FormattedTextProperty, new Binding ("ClassDescription", BindingMode.TwoWay, source: this));

                var username = new LabelCustom
                {
                    MaxLines = 2,
                    FontSize = 10,
                    TextColor = StyleKit.DisableTextColor
                };
                username.SetBinding(Label.FormattedTextProperty, new Binding ("UserName", BindingMode.TwoWay, source: this));

                // Horizontal layout with the icon on the left and a vertical stack of the three
                // labels on the right. Spacing is 0 inside the text stack so the lines sit tightly
                // together within the row height.
                Content = new StackLayout
                {
                    Padding = new Thickness(10,0,0,0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        imageIcon,
                        new StackLayout
                        {
                            Spacing = 0,
                            Padding = new Thickness(10,0,0,0),
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Orientation = StackOrientation.Vertical,
                            Children =
                            {
                                courseName,
                                classDescription,
                                username
                            }
                        }
                    }

                };
            }
        }

        /// <summary>
        /// Shared static palette and icon sources. The fields are mutable statics, so a change
        /// anywhere affects every later reader.
        /// </summary>
        public static class StyleKit
        {
            public static Color MediumGrey = Color.FromHex("9F9F9F");
            public static Color CardBorderColor = Color.FromHex("E3E3E3");
            public static Color LightTextColor = Color.FromHex("383838");
            public static Color DisableTextColor = Color.FromHex("aeaeae");
            public static Color BarBackgroundColor = Color.FromHex("375587");
            public static Color CardFooterBackgroundColor = Color.FromHex("F6F6F6");

            /// <summary>
            /// Colors intended for card status strips, grouped apart from the general palette.
            /// </summary>
            public static class Status
            {
                public static Color CompletedColor = Color.FromHex("00A2D3");
                public static Color AlertColor = Color.FromHex("E74C3C");
                public static Color UnresolvedColor = Color.FromHex("C5C5C5");
            }

            /// <summary>
            /// Image sources that refer to bundled image files by name. Each field is a single
            /// shared instance created once per process.
            /// </summary>
            public class Icons
            {
                public static FileImageSource Alert = new FileImageSource{File = "ic_alert.png"};
                public static FileImageSource Resume = new FileImageSource{File = "ic_resume.png"};
                public static FileImageSource Completed = new FileImageSource{File = "ic_completed.png"};
                public static FileImageSource Report = new FileImageSource{File = "ic_report.png"};
                public static FileImageSource Unresolved = new FileImageSource{File = "ic_unresolved.png"};
                public static FileImageSource Map = new FileImageSource{File = "ic_action_map_light.png"};
                public static FileImageSource SmallCalendar = new FileImageSource{File = "ic_calendarmini.png"};
                public static FileImageSource SmallClock = new FileImageSource{File = "ic_clockmini.png"};
            }
        }
    }
}
