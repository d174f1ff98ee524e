/*
 * Builds a fixed-height group header cell that shows the bound CategoryName in upper case through
 * ConverterStringToUpper. The name appears in bold grey on one line, truncated at the tail, and
 * sits at the bottom-left over a white background that is slightly see-through.
 */
using NorroTec.Core.Converter;
using NorroTec.Core.Model;
using Xamarin.Forms;

namespace NorroTec.Core.CellView {
  public class CellViewTrackHeader : ViewCell {
    public CellViewTrackHeader() {

      Height = 55;

      var lbl = new Label {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.End,
        FontAttributes = FontAttributes.Bold,
        FontSize = 16,
        MaxLines = 1,
        LineBreakMode = LineBreakMode.TailTruncation,
        TextColor = Color.Gray,
        HorizontalTextAlignment = TextAlignment.Start,
        VerticalTextAlignment = TextAlignment.End
      };

      lbl.SetBinding(
        Label.TextProperty,
        "CategoryName",
        BindingMode.Default,
        new ConverterStringToUpper());

      // MultiplyAlpha(0.8) gives white at 80% opacity. The bottom padding of 10 keeps the
      // bottom-aligned label off the cell's lower edge.
      var stack = new StackLayout {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,
        Orientation = StackOrientation.Horizontal,
        BackgroundColor = Color.White.MultiplyAlpha(0.8),
        Padding = new Thickness(10, 0, 20, 10),
        Children = {
          lbl
        }
      };

      View = stack;
    }
  }
}
