/*
 * Builds a three-line list cell for one miles entry: item type, bold description and a validity
 * line on the left, and a "Miles" caption over the score on the right. The constructor calls
 * DefineStyle before Initialize because Initialize reads the style fields when it creates the
 * labels. Both are virtual, so a subclass can change styling by overriding DefineStyle. They run
 * from the base constructor before any subclass constructor body, so overrides must not depend on
 * subclass fields set there.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Resource;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
	public class CellViewMiles : ViewCell
	{
		/// <summary>
		/// Style fields filled by DefineStyle and read once in Initialize; the miles caption and
		/// score labels use hard-coded black instead.
		/// </summary>
		protected string styleFontFamily;
		protected Color styleColorLine;
		protected Color styleColorText;
		protected Color styleColorBackground;

		public CellViewMiles()
		{
			DefineStyle();
			Initialize();
		}

		protected virtual void DefineStyle()
		{
			// A null FontFamily leaves the labels on the platform default font.
			styleFontFamily = null;
			styleColorLine = Color.Gray;
			styleColorText = Color.Black;
			styleColorBackground = Color.White;
		}

		protected virtual void Initialize()
		{
			Height = 85;

			var labelType = new Label
			{
				VerticalTextAlignment = TextAlignment.End,
				FontFamily = styleFontFamily,
				TextColor = styleColorText,
				Margin = new Thickness(5, 0),
				FontSize = 12
			};
			labelType.SetBinding(Label.TextProperty, "ObjectTypeDescription");


			var labelDescription = new LabelCustom
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(5, 0),
				FontFamily = styleFontFamily,
				FontAttributes = FontAttributes.Bold,
				TextColor = styleColorText,
				MaxLines = 1
			};
			labelDescription.SetBinding(Label.TextProperty, "ObjectDescription");


			var labelValidity = new Label
			{
				Margin = new Thickness(5, 0),
				FontFamily = styleFontFamily,
				FontSize = 10
			};
			// Visibility and colour are bound per item, so each entry decides whether to show its
			// expiry line and how to colour it.
			labelValidity.SetBinding(VisualElement.IsVisibleProperty, "ExpirationVisible");
			labelValidity.SetBinding(Label.TextColorProperty, "ExpirationDateColor");
			// The dd/MM/yyyy specifier only applies when ExpirationDate is a DateTime; a string
			// value is shown unchanged after the "Validade " prefix.
			labelValidity.SetBinding(Label.TextProperty, "ExpirationDate", stringFormat: "Validade {0:dd/MM/yyyy}");


			var labelMilesText = new Label
			{
				HorizontalOptions = LayoutOptions.End,
				Margin = new Thickness(5, 0),
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.End,
				FontSize = 12,
				TextColor = Color.Black,
				Text = AppResource.Miles
			};



			var labeMiles = new LabelCustom
			{
				HorizontalOptions = LayoutOptions.End,
				Margin = new Thickness(5, 0),
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.Black
			};
			labeMiles.SetBinding(Label.TextProperty, "MilesScore");

			var viewLine = new BoxView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				HeightRequest = 1,
				BackgroundColor = Color.FromHex("#e0e0e0"),
				Margin = new Thickness(0)
			};

			// With Height 85 and an 8,2 margin, the grid gets 81 units; the 3-unit last row leaves
			// 78, so each star row is 26.
			var grid = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(8, 2),
				ColumnSpacing = 0,
				RowSpacing = 0,
				RowDefinitions = {
									new RowDefinition { Height= new GridLength(1, GridUnitType.Star) },
									new RowDefinition { Height= new GridLength(1, GridUnitType.Star) },
									new RowDefinition { Height= new GridLength(1, GridUnitType.Star) },
									new RowDefinition { Height= new GridLength(3) }
								  },
				ColumnDefinitions = {
										new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
										new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
									}
			};


			// Column 0 holds the three text lines, and column 1, sized Auto, holds the caption
			// over the score.
			grid.Children.Add(labelType, 0, 0);
			grid.Children.Add(labelDescription, 0, 1);
			grid.Children.Add(labelValidity, 0, 2);
			grid.Children.Add(labelMilesText, 1, 0);
			grid.Children.Add(labeMiles, 1, 1);
			// The divider sits at the top of the 3-unit bottom row because of
			// VerticalOptions.Start, and the column span runs it under both columns.
			grid.Children.Add(viewLine, 0, 3);

			Grid.SetColumnSpan(viewLine, 2);

			View = grid;
		}
	}
}
