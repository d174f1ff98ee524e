/*
 * Builds a list cell with a bound name and status on the left and a progress badge with a fixed
 * caption on the right. All changing values come from bindings on the cell's BindingContext:
 * NameFormatted, StatusDescription and ProgressFormatted. Two vertical stacks, one for text and
 * one for progress, sit side by side in a horizontal stack that becomes the cell's View.
 */
using System;

using NorroTec.Core.Custom;
using NorroTec.Core.Model;
using NorroTec.Core.View;
using Xamarin.Forms;

namespace NorroTec.Core.CellView {
  public class CellViewTrackEnrollForChange : ViewCell {
    public CellViewTrackEnrollForChange() {
      var lblName = new LabelCustom() {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.Center,
        HorizontalTextAlignment = TextAlignment.Start,
        VerticalTextAlignment = TextAlignment.Center,
        Margin = new Thickness(0),
        MaxLines = 2
      };

      // The binding targets FormattedTextProperty rather than TextProperty, so NameFormatted must
      // supply formatted text with spans rather than a plain string. MaxLines limits it to two
      // lines.
      lblName.SetBinding(
          LabelCustom.FormattedTextProperty,
          "NameFormatted",
          Xamarin.Forms.BindingMode.Default);

      var lblStatus = new LabelCustom() {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.Center,
        HorizontalTextAlignment = TextAlignment.Start,
        VerticalTextAlignment = TextAlignment.Center,
        Margin = new Thickness(0),
        FontAttributes = FontAttributes.None,
        MaxLines = 1
      };

      lblStatus.SetBinding(
          LabelCustom.TextProperty,
          "StatusDescription",
          Xamarin.Forms.BindingMode.Default);

      var stackText = new StackLayout {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,
        Orientation = StackOrientation.Vertical,
        Padding = new Thickness(0),
        Spacing = 1,
        Children = {
          lblName,
          lblStatus
        }
      };
      // The badge shows ProgressFormatted as its text, drawn in white on a black box.
      var badge = new Badge(16, 32, 10) {
        HorizontalOptions = LayoutOptions.Center,
        VerticalOptions = LayoutOptions.End,
        BoxColor = Color.Black,
        TextColor = Color.White
      };

      badge.SetBinding(
          Badge.TextProperty,
          "ProgressFormatted",
          Xamarin.Forms.BindingMode.Default);

      // End alignment pins the progress column to the right edge, while stackText uses
      // FillAndExpand to take the remaining width. The caption under the badge is a static
      // resource string and is not bound.
      var stackProgress = new StackLayout {
        HorizontalOptions = LayoutOptions.End,
        VerticalOptions = LayoutOptions.CenterAndExpand,
        Orientation = StackOrientation.Vertical,
        Padding = new Thickness(1),
        Children = {
          badge,
          new LabelCustom() {
              FontAttributes = FontAttributes.None,
              HorizontalTextAlignment = TextAlignment.Center,
              VerticalTextAlignment = TextAlignment.Center,
              Text = Resource.AppResource.Progress,
              FontSize=8,
              MaxLines= 1
            }
        }
      };

      // Padding of 15 on the left and right and 5 on the top and bottom is the only space between
      // the cell's edges and its content.
      var stack = new StackLayout {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,
        Orientation = StackOrientation.Horizontal,
        Padding = new Thickness(15,5),
        Children = {
          stackText,
          stackProgress
        }
      };

      View = stack;
    }
  }
}
