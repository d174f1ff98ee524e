/*
 * Builds a bordered history row on a grid. A colored status strip runs down the left side, and
 * thin grey lines frame the top, bottom and right. The middle shows a static caption above the
 * bound finalization date. The right side shows the bound status description, followed by a
 * right-angle icon. StatusColor drives both the strip and the status text color, so one value
 * colors both. The outer 0.8-unit rows and the last column exist only to hold the border lines.
 */
using NorroTec.Core.Converter;
using NorroTec.Core.Custom;
using NorroTec.Core.Font;
using NorroTec.Core.Model;
using Xamarin.Forms;

namespace NorroTec.Core.CellView {
  public class CellViewTrackEnrolledHistory : ViewCell {

    public CellViewTrackEnrolledHistory() {
      var lineStatus = new BoxView {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand
      };

      // The strip's fill comes from StatusColor on the bound item.
      lineStatus.SetBinding(
        BoxView.BackgroundColorProperty,
        "StatusColor",
        Xamarin.Forms.BindingMode.Default);

      var txtStatusAndDate = new LabelCustom() {
        HorizontalTextAlignment = TextAlignment.Start,
        VerticalTextAlignment = TextAlignment.End,
        Margin = new Thickness(8, 0, 0, 0),
        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
        Text = Resource.AppResource.FinalizedIn
      };

      var txtDate = new LabelCustom() {
        HorizontalTextAlignment = TextAlignment.Start,
        VerticalTextAlignment = TextAlignment.Start,
        Margin = new Thickness(8, 0, 0, 0),
        TextColor = Color.Black,
        MaxLines = 1
      };

      // The format string "{0:g}" applies the current culture's short-date plus short-time pattern
      // to FinalizationDate, and MaxLines keeps the result on one line.
      txtDate.SetBinding(
        LabelCustom.TextProperty,
        "FinalizationDate",
        Xamarin.Forms.BindingMode.Default,
        null,
        "{0:g}");

      var lblStatus = new Label() {
        HorizontalOptions = LayoutOptions.End,
        VerticalOptions = LayoutOptions.CenterAndExpand,
        VerticalTextAlignment = TextAlignment.Center,
        Margin = new Thickness(8, 0, 4, 0)
      };

      lblStatus.SetBinding(
        Label.TextProperty,
        "StatusDescription",
        Xamarin.Forms.BindingMode.Default);

      // This second binding on the same label reuses StatusColor, so the text color always matches
      // the left strip.
      lblStatus.SetBinding(
        Label.TextColorProperty,
        "StatusColor",
        Xamarin.Forms.BindingMode.Default);

      var stackRight = new StackLayout {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,
        Children = {
          lblStatus
        }
      };

      var stackRightArrow = new StackLayout {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,
        Children = {
          new FontAwesomeLabel {
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(4, 0, 8, 0),
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            TextColor = Color.FromHex("#7a7a7a"),
            Text = FontAwesome.FAAngleRight
          }
        }
      };

      // Rows, top to bottom, are: 0.8 top border, 25 caption, 35 date and 0.8 bottom border.
      // Worked through, that gives a content height of 0.8+25+35+0.8 = 61.6, plus 3 of padding
      // above and below. Columns are: 5 status strip, a star column that takes the leftover width
      // for the text, two auto columns for the status and the arrow, and a 0.8 right border.
      var gridContent = new Grid {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        Padding = new Thickness(6, 3),
        ColumnSpacing = 0,
        RowSpacing = 0,
        BackgroundColor = Color.White,
        RowDefinitions = {
          new RowDefinition{ Height  = new GridLength(0.8, GridUnitType.Absolute) },
          new RowDefinition{ Height  = new GridLength(25, GridUnitType.Absolute) },
          new RowDefinition{ Height  = new GridLength(35, GridUnitType.Absolute) },
          new RowDefinition{ Height  = new GridLength(0.8, GridUnitType.Absolute) },
        },
        ColumnDefinitions = {
          new ColumnDefinition { Width  = new GridLength(5, GridUnitType.Absolute) },
          new ColumnDefinition { Width  = new GridLength(1, GridUnitType.Star) },
          new ColumnDefinition { Width  = new GridLength(1, GridUnitType.Auto) },
          new ColumnDefinition { Width  = new GridLength(1, GridUnitType.Auto) },
          new ColumnDefinition { Width  = new GridLength(0.8, GridUnitType.Absolute) },
        }
      };

      // Each line is a separate BoxView from GetLine, because one view instance can have only one
      // parent in the grid.
      var lineTop = GetLine();
      var lineBottom = GetLine();
      var lineRight = GetLine();

      // Children.Add takes the column first and the row second, so this places the strip at column
      // 0, row 0.
      gridContent.Children.Add(lineStatus, 0, 0);
      // The top and bottom lines start at column 1 and span columns 1–3. They therefore stop where
      // the status strip and the right border begin.
      gridContent.Children.Add(lineTop, 1, 0);
      gridContent.Children.Add(lineBottom, 1, 3);
      gridContent.Children.Add(lineRight, 4, 1);

      gridContent.Children.Add(txtStatusAndDate, 1, 1);
      gridContent.Children.Add(txtDate, 1, 2);

      gridContent.Children.Add(stackRight, 2, 1);
      gridContent.Children.Add(stackRightArrow, 3, 1);

      // The spans are set after adding the views. The strip and the right border cover all four
      // rows so they meet the top and bottom lines, and the status and arrow stacks span the
      // caption and date rows so they center over both.
      Grid.SetRowSpan(lineStatus, 4);
      Grid.SetRowSpan(stackRight, 2);
      Grid.SetRowSpan(stackRightArrow, 2);
      Grid.SetRowSpan(lineRight, 4);
      Grid.SetColumnSpan(lineTop, 3);
      Grid.SetColumnSpan(lineBottom, 3);

      View = gridContent;
    }

    /// <summary>
    /// Each call returns a new BoxView filled with light grey; it is used for the three border
    /// lines.
    /// </summary>
    private Xamarin.Forms.View GetLine() {
      var colorLine = Color.FromHex("#cccccc");
      var view = new BoxView {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,
        BackgroundColor = colorLine
      };
      return view;
    }
  }


}
