/*
 * Renders one TrackItem as a list cell and picks one of two layouts each time the binding context
 * changes. A SubTrack element gets a compact two-row card with a fixed cell height. Any other
 * TrackItem gets a four-row card with an icon, title, progress badge, enrollment-exchange button,
 * status text and a nested ListView, whose rows are again rendered by this same cell type. The
 * full layout stores its icon and nested list in fields, so it must be built before the icon is
 * loaded or nested taps arrive. Taps on the enrollment row and on nested rows are passed on
 * through two events that carry the tapped TrackItem.
 */
using System;
using System.Threading.Tasks;
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Enum;
using NorroTec.Core.Font;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using NorroTec.Core.View;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
    public class CellViewTrackItem : ViewCell
    {
        /// <summary>
        /// Replaced by every GetItemTrack call, so it always points at the image of the most
        /// recently built full layout. GetSubTrack leaves it untouched.
        /// </summary>
        protected Image imgIcon;

        #region Elements

        /// <summary>
        /// Raised only when a handler is attached and the bound item has ChangeEnroll set, after a
        /// short opacity flash of the element-type row.
        /// </summary>
        public event EventHandler<TrackItem> OnChangeEnrollTapped;

        #endregion

        #region SubElements

        /// <summary>
        /// Raised for rows tapped in the nested list. The sender passed on is the nested ListView,
        /// not this cell.
        /// </summary>
        public event EventHandler<TrackItem> OnSubElementsTapped;

        /// <summary>
        /// Recreated by each GetItemTrack call, and the ItemTapped handler is attached to each new
        /// instance.
        /// </summary>
        protected ListView listSubElements;

        #endregion

        public CellViewTrackItem()
        {
        }

        /// <summary>
        /// The whole View is rebuilt on every context change instead of rebinding the old one. A
        /// null context or one that is not a TrackItem leaves the current View and Height as they
        /// were, because neither branch assigns them.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var itemSubTrack = BindingContext as TrackItem;
            // SubTrack elements get the compact card. GetSubTrack sets the cell Height to 144
            // itself, so this branch needs no height logic.
            if (itemSubTrack != null && itemSubTrack.ElementType == TypeTrackElement.SubTrack)
            {
                View = GetSubTrack();
            }
            else
            {
                var item = BindingContext as TrackItem;
                if (item != null)
                {
                    // This must run before the icon capture below, because GetItemTrack is what
                    // assigns imgIcon for the new layout.
                    View = GetItemTrack();

                    // The fixed 184 is used only while the nested list is hidden. With the list
                    // visible, Height is reset to the default so the cell sizes to its content.
                    if (!item.ElementsTrackItemsIsVisible)
                    {
                        Height = 184;
                    }
                    else
                    {
                        Height = -1;
                    }

                    // The icon is resolved asynchronously after the view is assigned. The image of
                    // the layout just built is captured, so a later context change is not affected.
                    var icon = imgIcon;
                    // Setting Source touches a UI element, so the lookup and assignment are queued
                    // on the main thread instead of running inside the binding callback.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var imageSource = await ImageUtility.SourceAsync(item.IconUrl);
                        // When SourceAsync yields null, a bundled image name is used. The string
                        // converts implicitly to an ImageSource.
                        icon.Source = imageSource ?? "ic_track_light.png";
                    });
                }
            }
        }

        #region Utilities

        public Xamarin.Forms.View GetItemTrack()
        {
            // Placed in the grid's 60-unit absolute column. A 50-unit width plus the 10-unit left
            // margin fills that column exactly.
            imgIcon = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 50,
                WidthRequest = 50,
                Margin = new Thickness(10, 10, 0, 10)
            };

            var labTitle = new LabelCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                MaxLines = 2
            };
            // These bindings carry no source, so they resolve against the cell's BindingContext,
            // which the assigned View inherits.
            labTitle.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
            labTitle.SetBinding(Label.TextProperty, new Binding("ElementName"));

            // BoxColor Green is only the starting value. The ProgressColor binding below overrides
            // it once a context is present.
            var sklProgress = new Badge(16, 32, 10)
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                BoxColor = Color.Green
            };

            sklProgress.SetBinding(Badge.TextProperty, new Binding("ProgressFormatted"));
            sklProgress.SetBinding(Badge.TextColorProperty, new Binding("ProgressColorTextColor"));
            sklProgress.SetBinding(Badge.BoxColorProperty, new Binding("ProgressColor"));

            var sklProgressTitle = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(1),
                Children =
                {
                    sklProgress,
                    new LabelCustom
                        {
                            FontAttributes = FontAttributes.Bold,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            Text = AppResource.Progress,
                            FontSize = 10,
                            MaxLines = 1
                        }
                }
            };
            // When Enabled is false, the whole progress column is hidden, including the badge and
            // its caption.
            sklProgressTitle.SetBinding(VisualElement.IsVisibleProperty, new Binding("Enabled"));

            var labSubTitle = new LabelCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Color.Gray,
                MaxLines = 2,
                Margin = new Thickness(0)
            };
            labSubTitle.SetBinding(Label.TextProperty, new Binding("Message"));

            var stkInfo = new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Spacing = 2,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    labTitle,
                    labSubTitle
                }
            };

            // Sits in the outer grid's 90-unit row. Its columns are a fixed 60 for the icon, a
            // star column for title and message, and an Auto column for the progress block.
            var grdInfo = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5),
                Margin = new Thickness(0),
                ColumnSpacing = 5,
                RowSpacing = 0,
                HeightRequest = 85,
                RowDefinitions =
                    {
                        new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                    },
                ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = new GridLength(60, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Auto) }
                    }
            };

            grdInfo.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor"));
            grdInfo.Children.Add(imgIcon, 0, 0);
            grdInfo.Children.Add(stkInfo, 1, 0);
            grdInfo.Children.Add(sklProgressTitle, 2, 0);

            var labElementType = new LabelCustom
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };

            labElementType.SetBinding(Label.TextProperty, new Binding("ElementTypeName"));
            labElementType.SetBinding(Label.TextColorProperty, new Binding("TextColor"));

            var imgEnrollExchange = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 100,
                Source = "bt_enrollexchange.png"
            };

            // The button only shows when ChangeEnroll is true. The tap handler checks the same
            // flag, because the recognizer covers the whole row, including the label.
            imgEnrollExchange.SetBinding(VisualElement.IsVisibleProperty, new Binding("ChangeEnroll"));

            var grdElementType = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            grdElementType.Children.Add(labElementType);
            grdElementType.Children.Add(imgEnrollExchange);

            var tapElementType = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            // The bound item is read at tap time, so the current context is used. The row dims to
            // 0.5 for 50 ms as feedback before the event is raised. Nothing happens if no handler
            // is attached.
            tapElementType.Tapped += async (sender, e) =>
            {
                if (OnChangeEnrollTapped != null)
                {
                    var item = BindingContext as TrackItem;
                    if (item != null && item.ChangeEnroll)
                    {
                        grdElementType.Opacity = 0.5;
                        await Task.Delay(50);
                        grdElementType.Opacity = 1;
                        OnChangeEnrollTapped(sender, item);
                    }
                }
            };
            grdElementType.GestureRecognizers.Add(tapElementType);

            #region SubTrack

            var labStatusDescription = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            // Binding FormattedText rather than Text lets the status line mix spans of different
            // styles.
            labStatusDescription.SetBinding(Label.FormattedTextProperty, new Binding("StatusDescriptionFormatted"));
            labStatusDescription.SetBinding(Label.TextColorProperty, new Binding("TextColor"));

            // Each nested row is a fresh CellViewTrackItem, so nested SubTrack items get the
            // compact card and others get the full card again, with their own nested list.
            listSubElements = new ListView
            {
                HasUnevenRows = true,
                Margin = new Thickness(10, 0, 10, 10),
                BackgroundColor = Color.White,
                ItemTemplate = new DataTemplate(() => new CellViewTrackItem()),
                Footer = new BoxView { HeightRequest = 10 },
                SeparatorVisibility = SeparatorVisibility.None,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };

            listSubElements.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("ElementsTrackItems"));
            listSubElements.SetBinding(VisualElement.IsVisibleProperty, new Binding("ElementsTrackItemsIsVisible"));
            // The list's height comes from the model rather than from measuring its rows. Together
            // with the IsVisible binding, this decides how much space the star row takes.
            listSubElements.SetBinding(VisualElement.HeightRequestProperty, new Binding("ElementsTrackItemsHeight"));

            // The method group refers to this instance, so taps in the nested list are reported
            // through this cell's OnSubElementsTapped.
            listSubElements.ItemTapped += listSubElements_ItemTapped;

            #endregion

            // The grey background shows through the 1-unit padding and spacing as borders between
            // rows. The rows are: 40 for type and enroll, 90 for info, 40 for status, and star for
            // the nested list.
            return new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 10, 10, 0),
                Padding = new Thickness(1),
                ColumnSpacing = 1,
                RowSpacing = 1,
                BackgroundColor = Color.FromHex("dadada"),
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(40, GridUnitType.Absolute)},
                    new RowDefinition{ Height = new GridLength(90, GridUnitType.Absolute)},
                    new RowDefinition{ Height = new GridLength(40, GridUnitType.Absolute)},
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                },
                Children =
                {
                    { grdElementType, 0, 0 },
                    { grdInfo, 0, 1 },
                    { labStatusDescription, 0, 2 },
                    { listSubElements, 0, 3 }
                }
            };
        }

        /// <summary>
        /// Clearing SelectedItem first drops the selection highlight, so the same row can be tapped
        /// again and show no lingering selection.
        /// </summary>
        private void listSubElements_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            listSubElements.SelectedItem = null;
            var clickedItem = e.Item as TrackItem;
            if (clickedItem != null)
            {
                // Items that are not a TrackItem are ignored, and the null-conditional invoke
                // skips the call when nobody subscribed.
                OnSubElementsTapped?.Invoke(sender, clickedItem);
            }
        }

        /// <summary>
        /// Builds the compact card: a 40-unit row with the type name and a 90-unit row with the
        /// element name. As a side effect, it sets the cell Height to 144. It does not touch
        /// imgIcon or listSubElements.
        /// </summary>
        public Xamarin.Forms.View GetSubTrack()
        {
            // On iOS tablets the Micro named size is used, elsewhere the Default size. Up to three
            // lines are allowed for long names.
            var labStructName = new LabelCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.RuntimePlatform == "iOS" && Device.Idiom == TargetIdiom.Tablet ? Device.GetNamedSize(NamedSize.Micro, typeof(Label)) : Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                MaxLines = 3
            };
            labStructName.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
            labStructName.SetBinding(Label.TextProperty, new Binding("ElementName"));

            var stkstructName = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 10, 5),
                Margin = new Thickness(0)
            };
            stkstructName.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor"));
            stkstructName.Children.Add(labStructName);

            var labElementType = new LabelCustom
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold
            };

            labElementType.SetBinding(Label.TextProperty, new Binding("ElementTypeName"));
            labElementType.SetBinding(Label.TextColorProperty, new Binding("TextColor"));

            var stkElementTypeStructure = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 40,
                Children =
                {
                    labElementType
                }
            };

            var grdSubTrack = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 5),
                Padding = new Thickness(1),
                ColumnSpacing = 1,
                RowSpacing = 1,
                BackgroundColor = Color.FromHex("dadada"),
                RowDefinitions =
                        {
                            new RowDefinition{ Height = new GridLength(40, GridUnitType.Absolute)},
                            new RowDefinition { Height = new GridLength(90, GridUnitType.Absolute)}
                        },
                ColumnDefinitions =
                        {
                            new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                        },
                Children =
                        {
                            { stkElementTypeStructure, 0, 0 },
                            { stkstructName, 0, 1 }
                        }
            };

            Height = 144;

            return grdSubTrack;
        }

        #endregion
    }
}
