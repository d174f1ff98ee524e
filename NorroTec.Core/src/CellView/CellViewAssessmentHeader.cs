/*
 * Renders a group header, 55 units high, for assessment lists, showing the bound
 * AssessmentTypeDescription in upper case, bold and gray.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Converter;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
    public class CellViewAssessmentHeader : ViewCell
    {
		public CellViewAssessmentHeader()
		{
			Height = 55;

			var lblTitle = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				FontAttributes = FontAttributes.Bold,
				FontFamily = Skin.FontNameDefault,
				FontSize = 16,
				TextColor = Color.Gray,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.End
			};

			// The converter upper-cases only strings; a null or non-string value passes through
			// unchanged.
			lblTitle.SetBinding(Label.TextProperty, nameof(NorroTec.Core.Model.Assessment.AssessmentTypeDescription), converter: new ConverterStringToUpper());

			// The padding is left 10, top 0, right 20 and bottom 10, and End alignment keeps the
			// title near the bottom edge of the header.
			var stackLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 0, 20, 10),
				Children = {lblTitle}
			};

            View = stackLayout;
		}
    }
}
