/*
 * Shows one CategoryLibrary as a tappable row with an icon, a fixed category caption, the bound
 * name and an arrow. The whole layout is rebuilt on every binding context change, and a server
 * icon is then loaded asynchronously into the Image made for that context. Both a tap gesture on
 * the layout and the cell's Tapped event call Open, which passes the bound item to the handler
 * given to the constructor.
 */
using System;
using NorroTec.Core.Model;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Resource;
using Xamarin.Forms;
using NorroTec.Core.Custom;

namespace NorroTec.Core.CellView
{
    public class CellViewCategory : ViewCell
    {
        public interface ICellViewCategory
        {
            void OpenCategory(CategoryLibrary item);
        }

        /// <summary>
        /// Open calls this without a null check, so the constructor needs a non-null handler.
        /// </summary>
        private ICellViewCategory delegateCellViewCategory;
        protected Image imgIcon;

		public CellViewCategory(ICellViewCategory delegateCellViewCategory) 
        {
            // Only the height is set here. The View is created later, once a binding context
            // arrives.
            Height = 70;

            this.delegateCellViewCategory = delegateCellViewCategory;
		}

		/// <summary>
		/// Every context change builds a new layout and a new Image, so each LoadImages writes only
		/// to the Image built for its own context.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

            imgIcon = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 38,
                WidthRequest = 38,
                MinimumHeightRequest = 38,
                MinimumWidthRequest = 38,
                Aspect = Aspect.AspectFit
            };

            // Label.IsVisibleProperty is the inherited VisualElement property, so ShowIcon shows
            // or hides this Image.
            imgIcon.SetBinding(Label.IsVisibleProperty, nameof(CategoryLibrary.ShowIcon));

            var lblTotal = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                FontSize = 12,
                TextColor = Color.Gray,
                Text = AppResource.Category,
                VerticalTextAlignment = TextAlignment.End
            };

            var lblName = new LabelCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 16,
                MaxLines = 1,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Start
            };

            lblName.SetBinding(Label.TextProperty, nameof(CategoryLibrary.Name));

            var btnNext = new Image
            {
                Source = ImageSource.FromFile("ic_arrow_right.png"),
            };

            var labels = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
				Children = { lblTotal, lblName }
			};

			var layout = new StackLayout
			{
                Margin = new Thickness(20, 15, 5, 15),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
				Children = { imgIcon, labels, btnNext }
			};

            // The gesture on the layout and the cell's Tapped event both lead to Open.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) =>
            {
                Open();
            };
            layout.GestureRecognizers.Add(tapGestureRecognizer);
            
            View = layout;

            // Removing the handler before adding it keeps exactly one Tapped subscription, even
            // though this method runs on every context change.
            Tapped -= CellViewCategory_Tapped;
            Tapped += CellViewCategory_Tapped;

            LoadImages();
		}

        void CellViewCategory_Tapped(object sender, EventArgs e)
        {
            Open();
        }

        void Open()
        {
            // If the context is null or not a CategoryLibrary, OpenCategory receives null.
            var item = (BindingContext as CategoryLibrary);
            this.delegateCellViewCategory.OpenCategory(item);
        }


		protected virtual void LoadImages()
		{
			var bindingContext = BindingContext as CategoryLibrary;
			// By the time the await finishes, imgIcon may already point to a newer Image, so the
			// local copy holds the one built for this context.
			var targetIcon = imgIcon;

            if (bindingContext != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var server = new DataServer().GetServer();

                    // The instance string and UrlImage are joined with no separator, so any slash
                    // between them must come from one of the two values.
                    var imageSource = await ImageUtility.SourceAsync(Utility.GetServerInstance(server, false, false) + bindingContext.UrlImage);
                    // A null result falls back to the bundled ic_category.png.
                    targetIcon.Source = imageSource ?? "ic_category.png";
                });
            }
		}
    }
}
