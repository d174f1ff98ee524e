/*
 * Defines two Xamarin.Forms list cells for meeting alerts: a row cell showing an event date, a
 * description and a right-pointing chevron, and a header cell showing a title and a formatted
 * days-ahead count. Each constructor builds its whole view tree at once and assigns it to View.
 * The cells share no state, and every bound path resolves against the BindingContext the list
 * gives each cell.
 */
using NorroTec.Core.Font;
using NorroTec.Core.Resource;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
	public class CellViewMeetingAlert : ViewCell
	{
		public CellViewMeetingAlert()
		{
			// Fixed row height; the grid padding takes 20 of the 88 units, and the Auto date row
			// takes its text height, so the star description row gets the rest.
			Height = 88; ;

			var lblDate = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.Gray,
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center
			};
			// Binding paths resolve against each item's BindingContext; a misspelled or missing
			// property leaves the label empty rather than failing.
			lblDate.SetBinding(Label.TextProperty, "EventDate");

			var lblDescription = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				MaxLines = 2,
				TextColor = Color.Black,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			lblDescription.SetBinding(Label.TextProperty, "Description");

			var awesomeright = new FontAwesomeLabel
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				FontSize = 25,
				TextColor = Color.Gray,
				Text = FontAwesome.FAAngleRight
			};

			// Column 0 stretches for the two text rows, and column 1 is a fixed 10-unit strip for
			// the chevron, with 10 units of column spacing between them.
			var grid = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(30, 10, 15, 10),
				ColumnSpacing = 10,
				RowSpacing = 5,
				BackgroundColor = Color.White,
				RowDefinitions = new RowDefinitionCollection
				{
					new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
				},
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) },
				}
			};

			grid.Children.Add(lblDate, 0, 0);
			grid.Children.Add(lblDescription, 0, 1);
			grid.Children.Add(awesomeright, 1, 0);

			// Spanning both rows lets VerticalOptions.Center put the chevron in the middle of the
			// whole cell instead of only the date row.
			Grid.SetRowSpan(awesomeright, 2);
			View = grid;
		}
	}

	public class CellViewMeetingAlertHeader : ViewCell
	{
		public CellViewMeetingAlertHeader()
		{
			Height = 100; ;

			var lblTitle = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				FontAttributes = FontAttributes.Bold,
				FontSize = 24,
				TextColor = Color.FromHex("#4e4e4e"),
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.End
			};
			lblTitle.SetBinding(Label.TextProperty, "Title");

			var lblFuture = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				TextColor = Color.Gray,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.End
			};
			// The localized AppResource.AlertFuture string is used as a String.Format pattern with
			// DaysAhead as argument {0}, so the number appears only where that pattern places it.
			lblFuture.SetBinding(Label.TextProperty, "DaysAhead", stringFormat: AppResource.AlertFuture);

			// The outer grey stack fills the 100-unit cell, and the inner block aligns to its
			// bottom, with a 1-unit light-grey divider last.
			var layoutStack = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex("#ebebeb"),
				Orientation = StackOrientation.Vertical,
				Margin = new Thickness(0),
				Spacing = 0,
				Children =
				{
					new StackLayout
					{
						// EndAndExpand takes the spare height and pins the title block to the
						// bottom, and its 60%-alpha white lets the grey show through.
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions =LayoutOptions.EndAndExpand,
						Orientation = StackOrientation.Vertical,
						BackgroundColor = Color.White.MultiplyAlpha(0.6),
						Padding = new Thickness(20, 5, 20, 10),
						Children =
						{
							lblTitle,
							lblFuture
						}
					},
					new BoxView
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HeightRequest = 1,
						BackgroundColor = Color.LightGray
					}
				}
			};

			View = layoutStack;
		}
	}
}
