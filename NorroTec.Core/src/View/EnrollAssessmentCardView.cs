/*
 * Builds a tappable card that shows one assessment's identifier, description, status, passing
 * score, obtained score and extra text. The outer card exposes bindable properties and forwards
 * each one into two nested views through one-way bindings whose source is the card itself. The
 * first nested view is a narrow strip painted in the status color. The second is a details panel
 * with text labels and two score badges. Because the status color drives the strip, the status
 * text and the obtained-score badge, setting it once recolors all three, and a tap briefly dims
 * the card before raising OnClick.
 */
using System;
using NorroTec.Core.Custom;
using NorroTec.Core.Resource;
using Xamarin.Forms;

namespace NorroTec.Core.View
{
    /// <summary>
    /// Consumers only set or bind the public properties and subscribe to OnClick. The constructor
    /// has already wired every internal view to those properties, so no further setup call is
    /// needed before the card displays.
    /// </summary>
    public class EnrollAssessmentCardView : ContentView
    {
        // Properties
        public static readonly BindableProperty AssessmentIDProperty = BindableProperty.Create("AssessmentID", typeof(string), typeof(EnrollAssessmentCardView), "");
        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create("Description", typeof(string), typeof(EnrollAssessmentCardView), "");
        public static readonly BindableProperty StatusNameProperty = BindableProperty.Create("StatusName", typeof(string), typeof(EnrollAssessmentCardView), "");
        public static readonly BindableProperty StatusColorProperty = BindableProperty.Create("StatusColor", typeof(Color), typeof(EnrollAssessmentCardView), Color.White);
        /// <summary>
        /// The score defaults are a padded zero rather than an empty string, so the badges show a
        /// value before any score is bound.
        /// </summary>
        public static readonly BindableProperty PassingScoreFormattedProperty = BindableProperty.Create("PassingScoreFormatted", typeof(string), typeof(EnrollAssessmentCardView), " 0 ");
        public static readonly BindableProperty ScoreFormattedProperty = BindableProperty.Create("ScoreFormatted", typeof(string), typeof(EnrollAssessmentCardView), " 0 ");
        public static readonly BindableProperty AdditionalInformationProperty = BindableProperty.Create("AdditionalInformation", typeof(string), typeof(EnrollAssessmentCardView), "");

        /// <summary>
        /// Each wrapper property reads and writes its bindable property. Code assignment and data
        /// binding therefore feed the same stored value that the child bindings observe.
        /// </summary>
        public string AssessmentID { get { return (string)GetValue(AssessmentIDProperty); } set { SetValue(AssessmentIDProperty, value); } }
        public string Description { get { return (string)GetValue(DescriptionProperty); } set { SetValue(DescriptionProperty, value); } }
        public string StatusName { get { return (string)GetValue(StatusNameProperty); } set { SetValue(StatusNameProperty, value); } }
        public Color StatusColor { get { return (Color)GetValue(StatusColorProperty); } set { SetValue(StatusColorProperty, value); } }
        public string PassingScoreFormatted { get { return (string)GetValue(PassingScoreFormattedProperty); } set { SetValue(PassingScoreFormattedProperty, value); } }
        public string ScoreFormatted { get { return (string)GetValue(ScoreFormattedProperty); } set { SetValue(ScoreFormattedProperty, value); } }
        public string AdditionalInformation { get { return (string)GetValue(AdditionalInformationProperty); } set { SetValue(AdditionalInformationProperty, value); } }

        /// <summary>
        /// Raised after the tap feedback has finished, with the card as sender and empty event
        /// arguments.
        /// </summary>
        public event EventHandler OnClick;

        public EnrollAssessmentCardView()
        {
            // The padding leaves a 10-unit gap at the sides and 5 units above and below. Cards
            // stacked one after another are therefore separated by 10 units (5 + 5).
            Padding = new Thickness(10, 5, 10, 5);

            // Fixed layout with a 75-unit main row and a 25-unit information row. The columns are
            // 4 units for the status strip, the remaining width, then 100 and 50. The grey
            // background fills the information row, and the 0,1,1,1 padding leaves a one-unit grey
            // edge above and to the right of the white details panel.
            var _content = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("E3E3E3"),
                Padding = new Thickness(0, 1, 1, 1),
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition() { Height = new GridLength(75) },
                    new RowDefinition() { Height = new GridLength(25) },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = new GridLength(4) },
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(100) },
                    new ColumnDefinition() { Width = new GridLength(50) },
                }
            };

            var statusColorView = new EnrollAssessmentCardStatusColorView();
            statusColorView.SetBinding(EnrollAssessmentCardStatusColorView.StatusColorProperty, new Binding(nameof(StatusColor), BindingMode.Default, source: this));
            // Left 0, right 1, top 0 and bottom 2 place the strip in column 0 across both rows, so
            // the status color runs the full 100-unit card height.
            _content.Children.Add(statusColorView, 0, 1, 0, 2);

            var detailsView = new EnrollAssessmentCardDetailsView() { HorizontalOptions = LayoutOptions.FillAndExpand };
            detailsView.SetBinding(EnrollAssessmentCardDetailsView.AssessmentIDProperty, new Binding(nameof(AssessmentID), BindingMode.OneWay, source: this));
            detailsView.SetBinding(EnrollAssessmentCardDetailsView.DescriptionProperty, new Binding(nameof(Description), BindingMode.OneWay, source: this));
            detailsView.SetBinding(EnrollAssessmentCardDetailsView.StatusNameProperty, new Binding(nameof(StatusName), BindingMode.OneWay, source: this));
            // StatusColor is forwarded to the panel too, where it colors the status text and the
            // obtained-score badge.
            detailsView.SetBinding(EnrollAssessmentCardDetailsView.StatusColorProperty, new Binding(nameof(StatusColor), BindingMode.Default, source: this));
            detailsView.SetBinding(EnrollAssessmentCardDetailsView.PassingScoreFormattedProperty, new Binding(nameof(PassingScoreFormatted), BindingMode.OneWay, source: this));
            detailsView.SetBinding(EnrollAssessmentCardDetailsView.ScoreFormattedProperty, new Binding(nameof(ScoreFormatted), BindingMode.OneWay, source: this));
            // Right bound 4 is exclusive, so the panel covers columns 1 to 3 of row 0. That is the
            // star column plus 150 fixed units, and the panel's own 100-unit badge column sits
            // inside this width.
            _content.Children.Add(detailsView, 1, 4, 0, 1);

            // The label fills the 25-unit lower row and centers its text vertically within it, in
            // black at size 12.
            var additionalInformationLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions= LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontSize = 12,
            };
            additionalInformationLabel.SetBinding(Label.TextProperty, new Binding(nameof(AdditionalInformation), BindingMode.OneWay, source: this));

            // Placed in row 1 across columns 1 to 3. The 15-unit side padding indents the extra
            // text away from the status strip and the right edge.
            _content.Children.Add(new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 0, 15, 0),
                Children =
                {
                    additionalInformationLabel,
                }
            }, 1, 4, 1, 2);

            TapGestureRecognizer objTG = new TapGestureRecognizer();
            // The opacity drops to half for 50 milliseconds as visual feedback. Because the
            // handler awaits the delay, OnClick is raised only after opacity is back to 1. Rapid
            // taps each run their own dim-and-restore sequence and each raise the event.
            objTG.Tapped += async (sender, e) =>
            {
                this.Opacity = 0.5;
                await System.Threading.Tasks.Task.Delay(50);
                this.Opacity = 1;

                // Raising is skipped when no handler is subscribed.
                if (OnClick != null)
                    OnClick(this, EventArgs.Empty);
            };

            // The recognizer is attached to the card itself rather than to one child, so it covers
            // the whole card.
            this.GestureRecognizers.Add(objTG);

            this.Content = _content;
        }

        /// <summary>
        /// Renders only a colored fill whose background tracks StatusColor. The fill stays white
        /// until the card binds a color.
        /// </summary>
        public class EnrollAssessmentCardStatusColorView : ContentView
        {
            public static readonly BindableProperty StatusColorProperty = BindableProperty.Create("StatusColor", typeof(Color), typeof(EnrollAssessmentCardStatusColorView), Color.White);

            public Color StatusColor { get { return (Color)GetValue(StatusColorProperty); } set { SetValue(StatusColorProperty, value); } }

            public EnrollAssessmentCardStatusColorView()
            {
                var boxView = new BoxView()
                {
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill,
                };
                boxView.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(StatusColor), BindingMode.Default, source: this));
                this.Content = boxView;
            }

        }

        /// <summary>
        /// Two-column grid. The stacked identifier, description and status labels take the
        /// remaining width, and the two score badges sit in a fixed 100-unit column on the right.
        /// </summary>
        public class EnrollAssessmentCardDetailsView : ContentView
        {
            // Properties
            public static readonly BindableProperty AssessmentIDProperty = BindableProperty.Create("AssessmentID", typeof(string), typeof(EnrollAssessmentCardView), "");
            public static readonly BindableProperty DescriptionProperty = BindableProperty.Create("Description", typeof(string), typeof(EnrollAssessmentCardView), "");
            public static readonly BindableProperty StatusNameProperty = BindableProperty.Create("StatusName", typeof(string), typeof(EnrollAssessmentCardView), "");
            public static readonly BindableProperty StatusColorProperty = BindableProperty.Create("StatusColor", typeof(Color), typeof(EnrollAssessmentCardView), Color.White);
            public static readonly BindableProperty PassingScoreFormattedProperty = BindableProperty.Create("PassingScoreFormatted", typeof(string), typeof(EnrollAssessmentCardView), " 0 ");
            public static readonly BindableProperty ScoreFormattedProperty = BindableProperty.Create("ScoreFormatted", typeof(string), typeof(EnrollAssessmentCardView), " 0 ");

            public string AssessmentID { get { return (string)GetValue(AssessmentIDProperty); } set { SetValue(AssessmentIDProperty, value); } }
            public string Description { get { return (string)GetValue(DescriptionProperty); } set { SetValue(DescriptionProperty, value); } }
            public string StatusName { get { return (string)GetValue(StatusNameProperty); } set { SetValue(StatusNameProperty, value); } }
            public Color StatusColor { get { return (Color)GetValue(StatusColorProperty); } set { SetValue(StatusColorProperty, value); } }
            public string PassingScoreFormatted { get { return (string)GetValue(PassingScoreFormattedProperty); } set { SetValue(PassingScoreFormattedProperty, value); } }
            public string ScoreFormatted { get { return (string)GetValue(ScoreFormattedProperty); } set { SetValue(ScoreFormattedProperty, value); } }

            public EnrollAssessmentCardDetailsView()
            {
                // The white background covers the card's grey behind this panel, so the grey shows
                // only at the edges and in the information row.
                BackgroundColor = Color.White;

                // A single auto-height row centered vertically. When the content is shorter than
                // the card's 75-unit row, it sits in the middle.
                var _content = new Grid()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.White,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition(){ Height = GridLength.Auto },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition(){ Width = new GridLength(100) },
                    }
                };

                // Bold dark grey identifier, shown first in the text stack.
                var assessmentIDLabel = new Label()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions= LayoutOptions.FillAndExpand,
                    FontSize = 12,
                    TextColor = Color.FromHex("383838"),
                    FontAttributes = FontAttributes.Bold
                };
                assessmentIDLabel.SetBinding(Label.FormattedTextProperty, new Binding(nameof(AssessmentID), BindingMode.OneWay, source: this));

                // The custom label caps the description at two lines, which limits how tall the
                // text stack can grow.
                var descriptionLabel = new LabelCustom()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions= LayoutOptions.FillAndExpand,
                    MaxLines = 2,
                    FontSize = 12,
                    TextColor = Color.FromHex("383838"),
                };
                descriptionLabel.SetBinding(Label.FormattedTextProperty, new Binding(nameof(Description), BindingMode.OneWay, source: this));

                var statusNameLabel = new Label()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions= LayoutOptions.FillAndExpand,
                    FontSize = 12,
                    FontAttributes = FontAttributes.Bold
                };
                statusNameLabel.SetBinding(Label.FormattedTextProperty, new Binding(nameof(StatusName), BindingMode.OneWay, source: this));
                // The status text is drawn in the status color, so it matches the strip and the
                // obtained-score badge.
                statusNameLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(StatusColor), BindingMode.Default, source: this));

                // Added without coordinates, so it lands in row 0, column 0 (the star column). The
                // 5-unit left padding separates it from the status strip, and zero spacing keeps
                // the three lines tight.
                _content.Children.Add(new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(5, 0, 0, 0),
                    Spacing = 0,
                    Children =
                    {
                        assessmentIDLabel,
                        descriptionLabel,
                        statusNameLabel
                    }
                });

                // The passing-score badge is always grey. Only the obtained-score badge follows
                // the status color.
                var passingScoreBadge = new Badge(16,28,10)
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.End,
                    TextColor = Color.White,
                    BoxColor = Color.Gray,
                };
                passingScoreBadge.SetBinding(Badge.TextProperty, new Binding(nameof(PassingScoreFormatted), BindingMode.OneWay, source: this));

                var scoreBadge = new Badge(16,28,10)
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.End,
                    TextColor = Color.White
                };
                scoreBadge.SetBinding(Badge.TextProperty, new Binding(nameof(ScoreFormatted), BindingMode.OneWay, source: this));
                // The box color follows StatusColor, so a change of status recolors this badge
                // together with the status label.
                scoreBadge.SetBinding(Badge.BoxColorProperty, new Binding(nameof(StatusColor), BindingMode.Default, source: this));

                // Placed at column 1, row 0, given as left then top. It holds two vertical stacks
                // side by side, passing score first and obtained score second. Each stack is a
                // badge above an 8-point, single-line caption from the app's resources.
                _content.Children.Add(new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(2),
                    Children =
                    {
                        new StackLayout()
                        {
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Center,
                            Orientation = StackOrientation.Vertical,
                            Padding = new Thickness(2),
                            Children =
                            {
                                passingScoreBadge,
                                new LabelCustom()
                                {
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    Text = AppResource.NoteRequired,
                                    FontSize = 8,
                                    MaxLines = 1
                                }
                            }
                        },
                        new StackLayout()
                        {
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Center,
                            Orientation = StackOrientation.Vertical,
                            Padding = new Thickness(2),
                            Children =
                            {
                                scoreBadge,
                                new LabelCustom()
                                {
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    Text = AppResource.NoteObtained,
                                    FontSize = 8,
                                    MaxLines = 1
                                }
                            }
                        }
                    }
                }, 1, 0);

                this.Content = _content;
            }

        }
    }
}
