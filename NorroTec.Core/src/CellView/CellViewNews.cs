/*
 * Builds a news feed cell that stacks a cover image, a category line, a title of up to two lines,
 * and a row with the rating and the view count. All content comes from bindings on the item,
 * except the eye glyph next to the hit count. Unlike the other cells, it sets no Height, so its
 * size comes from the stacked content.
 */
using NorroTec.Core.Custom;
using NorroTec.Core.Font;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
	public class CellViewNews : ViewCell
	{
		public CellViewNews()
		{
			var image = new Image
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 200,
				Aspect = Aspect.AspectFill
			};
			image.SetBinding(Image.SourceProperty, "CoverImage");
			// When an item turns CoverImageVisibilty off, the hidden image takes no space in the
			// StackLayout, so the 200-unit image area collapses.
			image.SetBinding(VisualElement.IsVisibleProperty, "CoverImageVisibilty");

			var lblCategory = new LabelCustom
			{
				Margin = new Thickness(0, 5, 0, 0),
				MaxLines = 1,
				TextColor = Color.Gray,
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
			};
			lblCategory.SetBinding(Label.TextProperty, "Category");

			var lblTitle = new LabelCustom
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0),
				MaxLines = 2,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
			};
			lblTitle.SetBinding(Label.TextProperty, "Title");

			// RatingDescription is drawn in the FontAwesome font, so its characters render as icon
			// glyphs rather than as plain letters.
			var lblStars = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontFamily = FontAwesome.GetAwesomeFont(),
				TextColor = Color.FromHex("#ffac00")
			};
			lblStars.SetBinding(Label.TextProperty, "RatingDescription");

			var lblViewHits = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				FontFamily = FontAwesome.GetAwesomeFont(),
				TextColor = Color.Black,
				Text = FontAwesome.FAEye,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center
			};

			var lblHits = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				TextColor = Color.Black
			};
			lblHits.SetBinding(Label.TextProperty, "Hits");

			// The eye icon and the count sit 3 units apart as one group, and stackHits puts 10
			// units between that group and the rating.
			var horizontalStack = new StackLayout
			{
				Spacing = 3,
				Orientation = StackOrientation.Horizontal,
				Children = { lblViewHits, lblHits }
			};

			var stackHits = new StackLayout
			{
				Margin = new Thickness(0, 2, 0, 0),
				Spacing = 10,
				Orientation = StackOrientation.Horizontal,
				Children = { lblStars, horizontalStack}
			};

			// Spacing 0 keeps the elements flush, and gaps come only from the top margins on the
			// category and hits rows.
			var layoutStack = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(8, 10, 8, 15),
				Spacing = 0,
				BackgroundColor = Color.Transparent,
				Orientation = StackOrientation.Vertical,
				Children = {
							image,
							lblCategory,
							lblTitle,
							stackHits
							}
			};

			View = layoutStack;
		}
	}
}
