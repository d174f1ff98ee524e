/*
 * Builds a tappable card for an enrolled class: a colored strip on the left, a first row with the
 * class name, status text, an optional certificate block and a percentage badge, and a date line
 * below it. EnrollClassCardView holds the public bindable properties. Its constructor creates the
 * two nested views and binds each of their matching properties back to the card, so a value set on
 * the card flows down to the visible controls. A tap dims the card briefly and then raises
 * OnClick. StyleKit supplies colors that are read while the layout is built.
 */
using System;
using System.Threading.Tasks;
using NorroTec.Core.Custom;
using NorroTec.Core.Font;
using NorroTec.Core.Resource;
using Xamarin.Forms;

namespace NorroTec.Core.View
{
    /// <summary>
    /// Callers configure the card only through the eight bindable properties below and the OnClick
    /// event. The constructor builds and wires all child controls.
    /// </summary>
    public class EnrollClassCardView : ContentView
    {

        /// <summary>
        /// Raised after the tap feedback has finished, with the card as sender and EventArgs.Empty.
        /// Nothing happens when no handler is attached.
        /// </summary>
        public event EventHandler OnClick;

        /// <summary>
        /// Each CLR property is only a typed wrapper over GetValue/SetValue, so bindings and direct
        /// assignment share the same storage and change notification. The getter casts rely on the
        /// types declared in the matching BindableProperty.Create calls.
        /// </summary>
        public string ClassName
        {
            set
            {
                SetValue(ClassNameProperty, value);
            }

            get
            {
                return (string)GetValue(ClassNameProperty);
            }
        }

        public string StatusName
        {
            set
            {
                SetValue(StatusNameProperty, value);
            }

            get
            {
                return (string)GetValue(StatusNameProperty);
            }
        }

        /// <summary>
        /// StatusColor is used in two places: the background of the left strip and the text color
        /// of the status label.
        /// </summary>
        public Color StatusColor
        {
            set
            {
                SetValue(StatusColorProperty, value);
            }

            get
            {
                return (Color)GetValue(StatusColorProperty);
            }
        }

        public string PercentValue
        {
            set
            {
                SetValue(PercentValueProperty, value);
            }

            get
            {
                return (string)GetValue(PercentValueProperty);
            }
        }

        public Color PercentColor
        {
            set
            {
                SetValue(PercentColorProperty, value);
            }

            get
            {
                return (Color)GetValue(PercentColorProperty);
            }
        }

        public Color PercentTextColor
        {
            set
            {
                SetValue(PercentTextColorProperty, value);
            }

            get
            {
                return (Color)GetValue(PercentTextColorProperty);
            }
        }

        public string DateFormatted
        {
            set
            {
                SetValue(DateFormattedProperty, value);
            }

            get
            {
                return (string)GetValue(DateFormattedProperty);
            }
        }

        public bool HasCertificate
        {
            set
            {
                SetValue(HasCertificateProperty, value);
            }

            get
            {
                return (bool)GetValue(HasCertificateProperty);
            }
        }

        /// <summary>
        /// All eight properties default to TwoWay binding, so a binding from a view model with no
        /// explicit mode also writes changes back to its source. Until a value is set or bound, the
        /// card uses empty strings, a white status color, a gray badge with black text, and no
        /// certificate.
        /// </summary>
        public static readonly BindableProperty ClassNameProperty = BindableProperty.Create("ClassName", typeof(string), typeof(EnrollClassCardView), "", BindingMode.TwoWay);
        public static readonly BindableProperty StatusNameProperty = BindableProperty.Create("StatusName", typeof(string), typeof(EnrollClassCardView), "", BindingMode.TwoWay);
        public static readonly BindableProperty StatusColorProperty = BindableProperty.Create("StatusColor", typeof(Color), typeof(EnrollClassCardView), Color.White, BindingMode.TwoWay);
        /// <summary>
        /// The badge shows this default text until a percentage is supplied.
        /// </summary>
        public static readonly BindableProperty PercentValueProperty = BindableProperty.Create("PercentValue", typeof(string), typeof(EnrollClassCardView), "  0%", BindingMode.TwoWay);
        public static readonly BindableProperty PercentColorProperty = BindableProperty.Create("PercentColor", typeof(Color), typeof(EnrollClassCardView), Color.Gray, BindingMode.TwoWay);
        public static readonly BindableProperty PercentTextColorProperty = BindableProperty.Create("PercentTextColor", typeof(Color), typeof(EnrollClassCardView), Color.Black, BindingMode.TwoWay);
        public static readonly BindableProperty DateFormattedProperty = BindableProperty.Create("DateFormatted", typeof(string), typeof(EnrollClassCardView), "", BindingMode.TwoWay);
        public static readonly BindableProperty HasCertificateProperty = BindableProperty.Create("HasCertificate", typeof(bool), typeof(EnrollClassCardView), false, BindingMode.TwoWay);

        /// <summary>
        /// Builds the whole visual tree once. The child controls are local variables, so later
        /// changes reach them only through the bindings created here.
        /// </summary>
        public EnrollClassCardView()
        {
            Padding = new Thickness(10, 5, 10, 5);

            // The strip is placed in column 0 and spans both rows, so it runs the full 100-unit
            // height of the card.
            var statusColorView = new EnrollClassCardStatusColorView();
            // Giving the binding source: this ties the nested view to this card and not to the
            // inherited BindingContext, so the wiring still holds whatever BindingContext a page
            // assigns to the card.
            statusColorView.SetBinding(EnrollClassCardStatusColorView.StatusColorProperty, new Binding(nameof(StatusColor), source: this));

            // The details view takes row 0 across columns 1 to 3, which is everything to the right
            // of the strip.
            var detailsView = new EnrollClassCardDetailsView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Bindings written without a mode use the target property's default mode. Every nested
            // property here was declared TwoWay, so each link between the card and a nested view
            // is two-way, whether or not the mode is written explicitly.
            detailsView.SetBinding(EnrollClassCardDetailsView.ClassNameProperty, new Binding(nameof(ClassName), BindingMode.TwoWay, source: this));
            detailsView.SetBinding(EnrollClassCardDetailsView.StatusNameProperty, new Binding(nameof(StatusName), BindingMode.TwoWay, source: this));
            detailsView.SetBinding(EnrollClassCardDetailsView.StatusColorProperty, new Binding(nameof(StatusColor), source: this));
            detailsView.SetBinding(EnrollClassCardDetailsView.PercentValueProperty, new Binding(nameof(PercentValue), BindingMode.TwoWay, source: this));
            detailsView.SetBinding(EnrollClassCardDetailsView.PercentColorProperty, new Binding(nameof(PercentColor), source: this));
            detailsView.SetBinding(EnrollClassCardDetailsView.PercentTextColorProperty, new Binding(nameof(PercentTextColor), source: this));
            detailsView.SetBinding(EnrollClassCardDetailsView.DateFormattedProperty, new Binding(nameof(DateFormatted), BindingMode.TwoWay, source: this));
            detailsView.SetBinding(EnrollClassCardDetailsView.HasCertificateProperty, new Binding(nameof(HasCertificate), BindingMode.TwoWay, source: this));

            // The date is shown by this label in the second grid row, not by the details view.
            var dateLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand,
                XAlign = TextAlignment.Start, YAlign = TextAlignment.Center,
                TextColor = Color.Black,
                FontSize = 12
            };
            // Label.Text on its own defaults to one-way binding, so TwoWay is requested explicitly
            // here.
            dateLabel.SetBinding(Label.TextProperty, new Binding(nameof(DateFormatted), BindingMode.TwoWay, source: this));

            // The grid background is the border color. Its padding of (0,1,1,1) leaves a one-unit
            // gap on the top, right and bottom, where that color shows around the white details
            // view as a border; on the left the strip sits flush. The rows are 75 and 25 units.
            // The columns are a 4-unit strip, a star column that takes the remaining width, and
            // fixed columns of 100 and 50 units. For example, a 360-unit card minus 20 units of
            // horizontal padding and 1 unit of right grid padding leaves 339, so the star column
            // gets 339 − 4 − 100 − 50 = 185.
            Content = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = StyleKit.CardBorderColor,
                Padding = new Thickness(0,1,1,1),
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition{Height= new GridLength(75,GridUnitType.Absolute)},
                    new RowDefinition{Height= new GridLength(25,GridUnitType.Absolute)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width= new GridLength(4,GridUnitType.Absolute)},
                    new ColumnDefinition{Width= new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition{Width= new GridLength(100,GridUnitType.Absolute)},
                    new ColumnDefinition{Width= new GridLength(50,GridUnitType.Absolute)}
                },
                Children =
                {
                    { statusColorView, 0, 1, 0, 2 },

                    { detailsView, 1, 4, 0, 1 },

                    {
                        new StackLayout
                        {
                            // This stack takes columns 1 to 3 of the second row; in the Add
                            // arguments 1, 4, 1, 2, the right and bottom values are exclusive. The
                            // 15-unit side padding moves the date away from the strip and the
                            // border.
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Orientation = StackOrientation.Horizontal,
                            Padding = new Thickness(15, 0, 15, 0),
                            Children =
                            {
                                dateLabel
                            }
                        }, 1, 4, 1, 2
                    }
                }
            };

            // A single recognizer on the card handles taps; none of the nested views adds its own.
            var cardGesture = new TapGestureRecognizer();

            // The handler is async, so the dim, wait and restore sequence does not block the UI
            // thread. Two quick taps run two overlapping sequences and raise OnClick twice.
            cardGesture.Tapped += async (sender, e) =>
            {
                // Opacity is set back to 1 and not to its previous value, so any opacity set on
                // the card from outside is lost after a tap.
                this.Opacity = 0.5;
                await Task.Delay(50);
                this.Opacity = 1;

                // OnClick is raised only after the 50 ms delay, so subscribers see the card
                // already back at full opacity.
                OnClick?.Invoke(this, EventArgs.Empty);
            };

            GestureRecognizers.Add(cardGesture);
        }

        /// <summary>
        /// Draws the solid strip in the first grid column as a BoxView that fills the view.
        /// </summary>
        public class EnrollClassCardStatusColorView : ContentView
        {

            public Color StatusColor
            {
                set
                {
                    SetValue(StatusColorProperty, value);
                }

                get
                {
                    return (Color)GetValue(StatusColorProperty);
                }
            }

            /// <summary>
            /// The default is white, the same as the outer card's StatusColor default, so an unset
            /// status makes the strip blend into the white details area.
            /// </summary>
            public static readonly BindableProperty StatusColorProperty = BindableProperty.Create(nameof(StatusColor), typeof(Color), typeof(EnrollClassCardStatusColorView), Color.White, BindingMode.TwoWay);

            public EnrollClassCardStatusColorView()
            {
                var colorBox = new BoxView
                {
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill
                };
                // This completes a chain of bindings: the card's StatusColor goes to this view's
                // StatusColor, and from there to the BoxView background.
                colorBox.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(StatusColor), source: this));
                Content = colorBox;
            }
        }

        /// <summary>
        /// Holds the first row's content. The name and status are stacked on the left, the
        /// certificate block sits in a fixed 100-unit column, and the percentage badge with its
        /// caption sits in another fixed 100-unit column. Its properties mirror the outer card's
        /// and are filled through the bindings set in the outer constructor.
        /// </summary>
        public class EnrollClassCardDetailsView : ContentView
        {

            public string ClassName
            {
                set
                {
                    SetValue(ClassNameProperty, value);
                }

                get
                {
                    return (string)GetValue(ClassNameProperty);
                }
            }

            public string StatusName
            {
                set
                {
                    SetValue(StatusNameProperty, value);
                }

                get
                {
                    return (string)GetValue(StatusNameProperty);
                }
            }

            public Color StatusColor
            {
                set
                {
                    SetValue(StatusColorProperty, value);
                }

                get
                {
                    return (Color)GetValue(StatusColorProperty);
                }
            }

            public string PercentValue
            {
                set
                {
                    SetValue(PercentValueProperty, value);
                }

                get
                {
                    return (string)GetValue(PercentValueProperty);
                }
            }

            public Color PercentColor
            {
                set
                {
                    SetValue(PercentColorProperty, value);
                }

                get
                {
                    return (Color)GetValue(PercentColorProperty);
                }
            }

            public Color PercentTextColor
            {
                set
                {
                    SetValue(PercentTextColorProperty, value);
                }

                get
                {
                    return (Color)GetValue(PercentTextColorProperty);
                }
            }

            public string DateFormatted
            {
                set
                {
                    SetValue(DateFormattedProperty, value);
                }

                get
                {
                    return (string)GetValue(DateFormattedProperty);
                }
            }

            public bool HasCertificate
            {
                set
                {
                    SetValue(HasCertificateProperty, value);
                }

                get
                {
                    return (bool)GetValue(HasCertificateProperty);
                }
            }

            /// <summary>
            /// These properties use the same defaults as the outer card, so the nested controls
            /// show the same empty state before the outer bindings push any values.
            /// </summary>
            public static readonly BindableProperty ClassNameProperty = BindableProperty.Create(nameof(ClassName), typeof(string), typeof(EnrollClassCardDetailsView), "", BindingMode.TwoWay);
            public static readonly BindableProperty StatusNameProperty = BindableProperty.Create(nameof(StatusName), typeof(string), typeof(EnrollClassCardDetailsView), "", BindingMode.TwoWay);
            public static readonly BindableProperty StatusColorProperty = BindableProperty.Create(nameof(StatusColor), typeof(Color), typeof(EnrollClassCardDetailsView), Color.White, BindingMode.TwoWay);
            public static readonly BindableProperty PercentValueProperty = BindableProperty.Create(nameof(PercentValue), typeof(string), typeof(EnrollClassCardDetailsView), "  0%", BindingMode.TwoWay);
            public static readonly BindableProperty PercentColorProperty = BindableProperty.Create("PercentColor", typeof(Color), typeof(EnrollClassCardView), Color.Gray, BindingMode.TwoWay);
            public static readonly BindableProperty PercentTextColorProperty = BindableProperty.Create("PercentTextColor", typeof(Color), typeof(EnrollClassCardView), Color.Black, BindingMode.TwoWay);
            public static readonly BindableProperty DateFormattedProperty = BindableProperty.Create(nameof(DateFormatted), typeof(string), typeof(EnrollClassCardDetailsView), "", BindingMode.TwoWay);
            public static readonly BindableProperty HasCertificateProperty = BindableProperty.Create(nameof(HasCertificate), typeof(bool), typeof(EnrollClassCardDetailsView), false, BindingMode.TwoWay);


            public EnrollClassCardDetailsView()
            {

                // The white background covers the outer grid's border color, so that color is
                // visible only in the grid's padded edges.
                BackgroundColor = Color.White;

                var classNameLabel = new LabelCustom
                {
                    HorizontalOptions=LayoutOptions.FillAndExpand,
                    VerticalOptions=LayoutOptions.FillAndExpand,
                    MaxLines = 2,
                    FontSize=14,
                    TextColor=StyleKit.LightTextColor,
                    FontAttributes = FontAttributes.Bold
                };
                // The class name is bound to FormattedText and not to Text; the status label below
                // uses the same approach.
                classNameLabel.SetBinding(Label.FormattedTextProperty, new Binding(nameof(ClassName), BindingMode.TwoWay, source: this));

                var statusLabel = new Label
                {
                    HorizontalOptions=LayoutOptions.FillAndExpand,
                    VerticalOptions=LayoutOptions.FillAndExpand,
                    FontSize = 12,
                    FontAttributes = FontAttributes.Bold
                };
                statusLabel.SetBinding(Label.FormattedTextProperty, new Binding(nameof(StatusName), BindingMode.TwoWay, source: this));
                // The status text color follows StatusColor, so the status wording matches the
                // strip.
                statusLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(StatusColor), source: this));

                // The fixed 80-unit width keeps the certificate block inside its 100-unit column,
                // and HorizontalOptions End pushes it to the column's right edge. The icon and
                // caption come from FontAwesome and AppResource.
                var certificateLayout = new StackLayout
                {
                    HorizontalOptions=LayoutOptions.End,
                    VerticalOptions=LayoutOptions.CenterAndExpand,
                    MinimumWidthRequest=80,
                    WidthRequest=80,
                    Orientation=StackOrientation.Vertical,
                    Children =
                    {
                        new FontAwesomeLabel
                        {
                            HorizontalOptions=LayoutOptions.CenterAndExpand,
                            HorizontalTextAlignment=TextAlignment.Center,
                            VerticalTextAlignment= TextAlignment.Center,
                            TextColor=Color.FromHex("#daa520"),
                            Text=FontAwesome.FACertificate
                        },

                        new Label
                        {
                            HorizontalOptions=LayoutOptions.CenterAndExpand,
                            HorizontalTextAlignment=TextAlignment.Center,
                            VerticalTextAlignment= TextAlignment.Center,
                            FontSize=Device.GetNamedSize(NamedSize.Micro,typeof(Label)),
                            TextColor=Color.FromHex("#323232"),
                            Text=AppResource.CertificateAvailable
                        }
                    }
                };
                // Visibility follows HasCertificate, so the block is hidden by default. Its
                // 100-unit column stays reserved even while the block is hidden.
                certificateLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(HasCertificate), BindingMode.TwoWay, source: this));

                var percentBadge = new Badge(16,32,10)
                {
                    HorizontalOptions=LayoutOptions.Center,
                    VerticalOptions=LayoutOptions.End
                };
                // The badge's text, text color and fill color all come from the percent
                // properties, so by default it shows the "  0%" text in black on gray.
                percentBadge.SetBinding(Badge.TextProperty, new Binding(nameof(PercentValue), BindingMode.TwoWay, source: this));
                percentBadge.SetBinding(Badge.TextColorProperty, new Binding(nameof(PercentTextColor), source: this));
                percentBadge.SetBinding(Badge.BoxColorProperty, new Binding(nameof(PercentColor), source: this));

                // The grid has one row and three columns: a star column and two fixed 100-unit
                // columns. In the outer card this view spans columns 1 to 3. In the 360-unit
                // example that is 185 + 100 + 50 = 335 units, which leaves 335 − 200 = 135 for the
                // name column.
                Content =

                new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.White,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition
                        {
                            // An Auto row sizes to the tallest of the three column contents.
                            Height=GridLength.Auto
                        }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(100,GridUnitType.Absolute)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(100, GridUnitType.Absolute)
                        }
                    },
                    Children =
                        {

                            {
                                new StackLayout
                                {
                                    // A 5-unit left padding separates the name and status from the
                                    // strip, and Spacing 0 stacks the two labels with no gap
                                    // between them.
                                    HorizontalOptions=LayoutOptions.FillAndExpand,
                                    VerticalOptions=LayoutOptions.Center,
                                    Orientation=StackOrientation.Vertical,
                                    Children =
                                    {
                                        classNameLabel,

                                        statusLabel
                                    },
                                    Padding = new Thickness(5, 0, 0, 0),
                                    Spacing = 0
                                }, 0, 0
                            },

                            { certificateLayout, 1, 0 },

                            {
                                new StackLayout
                                {
                                    // The badge sits above a fixed caption taken from
                                    // AppResource.Profit, limited to one line.
                                    HorizontalOptions=LayoutOptions.End,
                                    VerticalOptions=LayoutOptions.Center,
                                    Orientation=StackOrientation.Vertical,
                                    Padding=5,
                                    Children=
                                    {
                                        percentBadge,

                                        new LabelCustom
                                        {
                                            FontAttributes = FontAttributes.Bold,
                                            XAlign=TextAlignment.Center,
                                            Text=AppResource.Profit,
                                            FontSize=10,
                                            MaxLines=1
                                        }
                                    }
                                }, 2, 0
                            }

                        }
                };
            }
        }

        /// <summary>
        /// A shared palette of static colors. The card reads CardBorderColor for its border and
        /// LightTextColor for the class name, and only while it is being constructed. Because these
        /// are mutable static fields, changing one later affects only cards built after the change.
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
            /// Colors grouped for status values. The card shows a status color only through its
            /// StatusColor property.
            /// </summary>
            public static class Status
            {
                public static Color CompletedColor = Color.FromHex("00A2D3");

                public static Color AlertColor = Color.FromHex("E74C3C");

                public static Color UnresolvedColor = Color.FromHex("C5C5C5");
            }
        }

    }
}
