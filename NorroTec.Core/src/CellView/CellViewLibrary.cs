/*
 * Builds the list cell for one library document: an icon with a read check mark, the publish date,
 * the title and the category, all bound to the cell's BindingContext. The whole view tree is
 * rebuilt each time the binding context changes, and the icon image then downloads asynchronously.
 * Tapping the row, or the cell itself, passes the item to the host's OpenWebPage. Tapping the icon
 * builds a separate detail header and body and passes both to the host's Details. The detail
 * button closes that detail and then opens the item. Callers get cells through GetInstance, which
 * may substitute a registered custom subclass.
 */
using FFImageLoading.Forms;
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using System;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
    public class CellViewLibrary : ViewCell
    {
        /// <summary>
        /// Callbacks through which the cell hands work to its host: the cell only builds views and
        /// never opens a page or shows a detail panel itself.
        /// </summary>
        public interface ICellViewLibrary
        {
            void OpenWebPage(DocumentLibrary item);
            void Details(Xamarin.Forms.View header, Xamarin.Forms.View details);
            void CloseDetail();
        }


        /// <summary>
        /// Shared by every instance; GetInstance asks it whether a custom subclass has been
        /// registered.
        /// </summary>
        protected static InstancesController<CellViewLibrary> ictrl = new InstancesController<CellViewLibrary>();

        /// <summary>
        /// With no custom type registered, returns a plain CellViewLibrary; otherwise the
        /// controller builds one, where the 0 matches the IoCConstructor(0) tag on the protected
        /// constructor below.
        /// </summary>
        public static CellViewLibrary GetInstance(ICellViewLibrary delegateCellViewLibrary)
        {
            if (!ictrl.HasCustom())
                return new CellViewLibrary(delegateCellViewLibrary);
            else
                return ictrl.GetInstance(0, delegateCellViewLibrary);
        }

        [IoCConstructor(0)]
        protected CellViewLibrary(ICellViewLibrary delegateCellViewLibrary)
        {
            // Fixed row height, so rows do not size themselves from their content.
            Height = 70;
            this.delegateCellViewLibrary = delegateCellViewLibrary;
        }

        /// <summary>
        /// Set once in the constructor and called without a null check by OpenUrl, ViewDetail and
        /// the detail button, so it must not be null.
        /// </summary>
        protected ICellViewLibrary delegateCellViewLibrary;
        /// <summary>
        /// Assigned only by ViewDetail, so it stays null until the icon has been tapped at least
        /// once.
        /// </summary>
        protected StackLayout laySubDetail;
        /// <summary>
        /// Kept as a field so the async load in LoadImages sets the source of the icon in the
        /// layout built by the latest rebinding.
        /// </summary>
        protected Image imgIcon;

        /// <summary>
        /// Rebuilds every child view and re-adds the tap handlers for the new item. Because a new
        /// view replaces View each time, handlers on the old layouts go with it, and Tapped keeps
        /// a single subscription across calls.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            imgIcon = new Image()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 38,
                WidthRequest = 38,
                MinimumHeightRequest = 38,
                MinimumWidthRequest = 38,
                Aspect = Aspect.AspectFill
            };
            // With AbsoluteLayoutFlags.All, position and size are proportions of the parent:
            // (0,0,0.8,0.8) places the icon at the top left, covering 80% of the width and height.
            AbsoluteLayout.SetLayoutFlags(imgIcon, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(imgIcon, new Rectangle(0, 0, 0.8, 0.8));

            Image imgRead = new Image()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 14,
                WidthRequest = 14,
                Source = ImageSource.FromFile("ic_check.png"),
                Aspect = Aspect.AspectFill
            };
            // The check mark is shown only while the bound item's LibraryItemRead is true.
            imgRead.SetBinding(Image.IsVisibleProperty, "LibraryItemRead");
            // Proportional position (1,1) aligns the check mark to the bottom-right corner at half
            // size. In a 48-unit box it is 24 units wide and starts at 24, so it overlaps the
            // icon's corner.
            AbsoluteLayout.SetLayoutFlags(imgRead, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(imgRead, new Rectangle(1, 1, 0.5, 0.5));

            LabelCustom lblPublishDate = new LabelCustom()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                MaxLines = 1,
                FontSize = 12,
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.End
            };
            lblPublishDate.SetBinding(Label.TextProperty, "PublishDateFormated");
            // In the dark theme the row sits on a light box (see below), so the date switches to
            // black and is left-aligned.
            if (Client.theme == "dark")
            {
                lblPublishDate.HorizontalTextAlignment = TextAlignment.Start;
                lblPublishDate.TextColor = Color.Black;
            }
                

            LabelCustom lblTitle = new LabelCustom()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                FontSize = 14,
                MaxLines = 1,
                TextColor = Color.Black
            };
            lblTitle.SetBinding(Label.TextProperty, "Title");

            Label lblCategoryDescription = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                FontSize = 12,
                TextColor = Color.Gray
            };
            lblCategoryDescription.SetBinding(Label.TextProperty, "CategoryDescription");

            // Thickness order is left, top, right, bottom: 5 left, 8 above and below, 10 right.
            var cellLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(5, 8, 10, 8),
                BackgroundColor = Color.Transparent,
                Spacing = 0
            };
            // Date sits directly above the title with no spacing. The category description goes in
            // a second block below them.
            cellLayout.Children.Add(new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                Spacing = 0,
                Children =
                {
                    lblPublishDate,
                    lblTitle
                }
            }
            );
            cellLayout.Children.Add(new StackLayout()
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                Children =
                {
                    lblCategoryDescription
                }
            });

            // Icon column: a 10-unit left padding and a 48-unit minimum width keep it from
            // collapsing when the icon has not loaded yet.
            StackLayout cellIconLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 5, 0, 5),
                BackgroundColor = Color.Transparent,
                MinimumWidthRequest = 48,
                Children =
                {
                    new AbsoluteLayout()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            imgIcon,
                            imgRead
                        }
                    }
                }
            };
            var layIcon = cellIconLayout;
            // The icon has its own tap handler. It dims to 0.6 opacity, fades back to full over
            // 250 ms, and opens the detail view instead of the document.
            layIcon.GestureRecognizers.Add(new TapGestureRecognizer((sender) =>
            {
                layIcon.Opacity = 0.6;
                layIcon.FadeTo(1, 250);
                ViewDetail();
            }));

            StackLayout layout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0, 0, 0, 0),
                Children =
                {
                    cellIconLayout,
                    cellLayout
                }
            };
            var cellLayout2 = layout;
            // A tap on the whole row gives the same 250 ms fade feedback and opens the document
            // through the host.
            cellLayout2.GestureRecognizers.Add(new TapGestureRecognizer((sender) =>
            {
                cellLayout2.Opacity = 0.6;
                cellLayout2.FadeTo(1, 250);
                OpenUrl();
            }));

            // Dark and transparent themes inset the row by 10 horizontally and 5 vertically. Any
            // other theme keeps the zero-margin default.
            if (Client.theme == "dark")
            {
                cellLayout2.BackgroundColor = Skin.backgroundBoxWhite;
                cellLayout2.Margin = new Thickness(10, 5);
            }
            else if (Client.theme == "transparent")
            {
                cellLayout2.BackgroundColor = Color.Transparent;
                cellLayout2.Margin = new Thickness(10, 5);
            }

            View = cellLayout2;
            Tapped -= CellViewLibrary_Tapped;
            Tapped += CellViewLibrary_Tapped;
            // Runs after View is replaced, so imgIcon already refers to the icon in the new
            // layout.
            LoadImages();
        }

        /// <summary>
        /// Wired to the detail panel's button: it dismisses the detail first and then opens the
        /// same item the cell is currently bound to.
        /// </summary>
        protected void btnVisualization_Clicked(object sender, EventArgs e)
        {
            delegateCellViewLibrary.CloseDetail();
            OpenUrl();
        }

        /// <summary>
        /// Handler for the cell's own Tapped event, so selecting the cell opens the document just
        /// like tapping the row layout.
        /// </summary>
        protected void CellViewLibrary_Tapped(object sender, EventArgs e)
        {
            OpenUrl();
        }

        /// <summary>
        /// Does nothing when the binding context is not a DocumentLibrary. The download runs on the
        /// main thread's dispatcher, and the await frees that thread while it waits.
        /// </summary>
        protected virtual void LoadImages()
        {
            var item = BindingContext as DocumentLibrary;
            if (item != null)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    // The icon URL is the server address and IconURL joined with nothing in
                    // between, so IconURL must fit the form of the server string.
                    var imageSource = await ImageUtility.SourceAsync(Utility.GetServerInstance(new DataServer().GetServer(), false, false) + item.IconURL);
                    // Cells are reused by the list. If the binding context changed while the
                    // download ran, the finished image belongs to an older item and is dropped.
                    if (ReferenceEquals(BindingContext, item))
                        imgIcon.Source = imageSource;
                });              
            }
        }

        private void OpenUrl()
        {
            // Hard cast: a non-null context of another type throws InvalidCastException, while a
            // null context passes null to the host.
            var item = (DocumentLibrary)BindingContext;
            delegateCellViewLibrary.OpenWebPage(item);
        }

        /// <summary>
        /// Reads the item once, builds a header (icon, title, open button) and a body of optional
        /// sections, and hands both to the host. Nothing is attached to the cell itself.
        /// </summary>
        protected virtual async void ViewDetail()
        {
            var item = (DocumentLibrary)BindingContext;
            #region Componentes do Detalhe
            var imgIconHeader = new Image()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 70,
                WidthRequest = 70,
                Aspect = Aspect.AspectFill
            };
            // The header is handed over before this download finishes, so the large icon appears
            // once it arrives.
            Device.BeginInvokeOnMainThread(async () => {
                imgIconHeader.Source = await ImageUtility.SourceAsync(Utility.GetServerInstance(new DataServer().GetServer(), false, false)+item.IconURL);
            });
            var lblTitle = new LabelCustom()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                Text = item.Title,
                TextColor = Color.White,
                MaxLines = 3
            };
            var btnAcessarTreeView = new ButtonCustom()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Text = AppResource.ViewDocument,
                colorType = ButtonCustom.typeColor.Blue,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                HeightRequest = 33,
                WidthRequest = 185,
                MinimumWidthRequest = 185,
                Tag = item.Url,
                FontSize = 12
            };
            // Clicking goes through btnVisualization_Clicked, which closes the detail and then
            // opens the item via OpenUrl.
            btnAcessarTreeView.Clicked += btnVisualization_Clicked;
            var layTitleHeader = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    lblTitle,
                    new StackLayout()
                    {
                        WidthRequest = 185,
                        MinimumWidthRequest = 185,
                        Children =
                        {
                            btnAcessarTreeView
                        }
                    }
                }
            };
            var layHeader = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5),
                Children =
                {
                    imgIconHeader,
                    layTitleHeader
                }
            };
            var lbDescription = new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Text = AppResource.Description,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };
            var lbValueDescription = new LabelCustom()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Text = item.DocumentDescription,
                TextColor = Color.Black,
                MaxLines = 5
            };
            // Each section hides its label and value together when the item's matching has-flag is
            // false.
            var layDescription = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 5, 0, 0),
                IsVisible = item.hasDocumentDescription,
                Children =
                {
                    lbDescription,
                    lbValueDescription
                }
            };
            var lbAuthor = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                Text = AppResource.Author,
                TextColor = Color.Black
            };
            var lbValueAuthor = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.Black,
                Text = item.Author
            };
            var layAuthor = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 5, 0, 0),
                IsVisible = item.hasAuthor,
                Children =
                {
                    lbAuthor,
                    lbValueAuthor
                }
            };
            var lbTag = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                Text = AppResource.Tag,
                TextColor = Color.Black
            };
            var lbValueTag = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.Black,
                Text = item.Keywords
            };
            var layTag = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 5, 0, 0),
                IsVisible = item.hasKeywords,
                Children =
                {
                    lbTag,
                    lbValueTag
                }
            };
            var lbReadPercentage = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                Text = AppResource.LibraryReadPercentage,
                TextColor = Color.Black
            };
            var lbValueReadPercentage = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.Black,
                Text = item.LibraryItemReadPercentage.ToString("N0") + "%"
            };
            var layReadPercentage = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 5, 0, 0),
                IsVisible = Functionality.ValidateFunctionality(TypeFunctionality.LibraryItemReadPercentage),
                Children =
                {
                    lbReadPercentage,
                    lbValueReadPercentage
                }
            };
            // Kept in the field laySubDetail, unlike the other detail views, which live only in
            // locals.
            laySubDetail = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                Padding = new Thickness(8),
                Children =
                {
                    layDescription,
                    layAuthor,
                    layTag,
                    layReadPercentage
                }
            };
            #endregion Componentes do Detalhe
            // The host decides how and where the header and body are shown.
            delegateCellViewLibrary.Details(layHeader, laySubDetail);
        }
    }
}
