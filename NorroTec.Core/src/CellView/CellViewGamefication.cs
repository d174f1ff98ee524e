/*
 * Builds a framed list cell for one gamification item. A grid lays the item's name beside a small
 * ranking carousel on top. A bottom row shows either points and conquests bars or a subscribe bar,
 * depending on two bound registration flags. Initialize builds the layout once, and GetCarousel
 * creates the carousel and stores it in a field. OnAppearing later uses that field to find the
 * carousel in the top row, removes it and appends a freshly built one.
 */
using System;
using CarouselView.FormsPlugin.Abstractions;
using NorroTec.Core.Custom;
using NorroTec.Core.Font;
using NorroTec.Core.View;
using Gamification = NorroTec.Core.Model.GameficationItem;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
    public class CellViewGamefication : ViewCell
    {
        /// <summary>
        /// Set in OnAppearing's else branch; on iOS it is false for the first appearance, so the
        /// carousel swap is skipped then and runs on later appearances.
        /// </summary>
        private bool isLoad;
        /// <summary>
        /// Holds the most recent carousel built by GetCarousel; OnAppearing uses it to find and
        /// remove the one currently in the layout.
        /// </summary>
        private CarouselViewControl carouselRanking;

        public CellViewGamefication()
        {
            // Initialize is virtual and called from the constructor, so a subclass override runs
            // before that subclass's own constructor body.
            Initialize();
        }

        protected virtual void Initialize()
        {
            Height = 130;

            LabelCustom labelTitle = new LabelCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 0, 0),
                MaxLines = 3
            };
            // MaxLines 3 lets long names wrap up to three lines in the space left of the carousel.
            labelTitle.SetBinding(Label.TextProperty, nameof(Gamification.Name));

            // This row must be the first child added to the grid, because OnAppearing looks for
            // the carousel under Children[0].
            StackLayout stackBarPoints = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White,
                Spacing = 5,
                Padding = new Thickness(10, 0),
                Children =
                {
                    labelTitle,
                    GetCarousel()
                }
            };

            // The Text is a glyph code from the FontAwesome class, drawn as a star only because
            // FontFamily is set to the matching icon font.
            Label iconPoints = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 18,
                TextColor = Color.Black,
                Text = FontAwesome.FAStar,
                FontFamily = FontAwesome.GetAwesomeFont()
            };

            LabelCustom textViewDescriptionPoints = new LabelCustom
            {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontSize = 11.5,
                MaxLines = 2
            };
            textViewDescriptionPoints.SetBinding(Label.TextProperty, nameof(Gamification.PointsDescription));

            StackLayout stackBarDescriptionPoints = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(8, 5, 8, 5),
                BackgroundColor = Color.FromHex("F6F6F6"),
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    iconPoints,
                    textViewDescriptionPoints
                }
            };
            // Shown only when UserIsRegistered is true; the conquests bar uses the same flag, so
            // both bars appear or vanish together.
            stackBarDescriptionPoints.SetBinding(VisualElement.IsVisibleProperty, nameof(Gamification.UserIsRegistered));

            Label iconConquests = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 18,
                TextColor = Color.Black,
                Text = FontAwesome.FATrophy,
                FontFamily = FontAwesome.GetAwesomeFont()
            };

            LabelCustom textViewConquests = new LabelCustom
            {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontSize = 11.5,
                MaxLines = 2
            };
            textViewConquests.SetBinding(Label.TextProperty, nameof(Gamification.ConquestsDescription));

            StackLayout stackBarDescriptionConquests = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(8, 5, 8, 5),
                BackgroundColor = Color.FromHex("F6F6F6"),
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    iconConquests,
                    textViewConquests
                }
            };
            stackBarDescriptionConquests.SetBinding(VisualElement.IsVisibleProperty, nameof(Gamification.UserIsRegistered));

            StackLayout stackBarSubscribe = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(8, 5, 8, 5),
                BackgroundColor = Color.FromHex("78cb78"),
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.Black,
                        Text = Resource.AppResource.Subscribe
                    }
                }
            };
            // Bound to UserIsNotRegistered, so this bar replaces the points and conquests bars in
            // the bottom row.
            stackBarSubscribe.SetBinding(VisualElement.IsVisibleProperty, nameof(Gamification.UserIsNotRegistered));


            // Spacing 1 lets the grid's grey background show as a thin divider between the bars.
            StackLayout rowPointsAndButton = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 1,
                Children =
                {
                    stackBarDescriptionPoints,
                    stackBarDescriptionConquests,
                    stackBarSubscribe
                }
            };

            // The grid is 4 by 4, with 1-unit outer rows and columns, and spacing 1 lets the grey
            // E3E3E3 background show as a frame and dividers. If the cell gets its full 130, the
            // vertical margin of 2 leaves 126. The top content row then gets the rest: 126 - 1 -
            // 40 - 1 - 3 (spacing) = 81.
            Grid gridRoot = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 2),
                ColumnSpacing = 1,
                RowSpacing = 1,
                BackgroundColor = Color.FromHex("E3E3E3"),
                RowDefinitions = {
                    new RowDefinition { Height = 1 },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = 1 }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = 1 },new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = 1 }
                }
            };
            // Both rows go in column 1 and span columns 1 and 2, staying inside the 1-unit border
            // columns 0 and 3.
            gridRoot.Children.Add(stackBarPoints, 1, 1);
            gridRoot.Children.Add(rowPointsAndButton, 1, 2);

            Grid.SetColumnSpan(stackBarPoints, 2);
            Grid.SetColumnSpan(rowPointsAndButton, 2);

            View = gridRoot;
        }




        /// <summary>
        /// Replaces the carousel in the top row with a freshly built one, keeping the same
        /// bindings, each time the cell reappears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // && binds tighter than ||, so this reads (isLoad and iOS) or Android: on Android
                // the swap runs on every appearance and isLoad is never set; on iOS it runs from
                // the second appearance on.
                if (isLoad && Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android")
                {
                    var parent = View as Grid;

                    if (parent != null)
                    {
                        // Children[0] is stackBarPoints, the first child added in Initialize; the
                        // null check covers a call before any carousel exists.
                        if (carouselRanking != null && parent.Children.Count > 0 && parent.Children[0] is StackLayout)
                        {
                            var stackParent = (StackLayout)parent.Children[0];

                            if (stackParent.Children.Contains(carouselRanking))
                            {
                                stackParent.Children.Remove(carouselRanking);

                                // The title was the first child and the carousel the last, so
                                // removing and appending keeps the order: [title, old] becomes
                                // [title], then [title, new].
                                stackParent.Children.Add(GetCarousel());
                            }
                        }
                    }
                }
                else
                    isLoad = true;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Each call builds a new carousel and overwrites carouselRanking, so the field always
        /// points at the last one created.
        /// </summary>
        private Xamarin.Forms.View GetCarousel()
        {
            // Width 75 and End alignment keep the carousel narrow at the right of the top row,
            // with a 10-unit top margin.
            carouselRanking = new CarouselViewControl() { HorizontalOptions = LayoutOptions.End, Margin = new Thickness(0, 10, 0, 0) };
            carouselRanking.WidthRequest = 75;
            carouselRanking.ShowIndicators = true;
            carouselRanking.Orientation = CarouselViewOrientation.Horizontal;

            // The template factory runs once per ranking item, creating a separate
            // GameficationRankingView for each page of the carousel.
            carouselRanking.ItemTemplate = new DataTemplate(() =>
            {
                return new GameficationRankingView(true, 0);
            });

            carouselRanking.SetBinding(CarouselViewControl.ItemsSourceProperty, nameof(Gamification.Rankings));
            // HasRankings hides the whole carousel, leaving the title alone in the top row.
            carouselRanking.SetBinding(VisualElement.IsVisibleProperty, nameof(Gamification.HasRankings));

            return carouselRanking;
        }

    }
}
