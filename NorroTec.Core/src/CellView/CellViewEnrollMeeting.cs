/*
 * Builds the list row for one enrolled meeting. On the left, a column stacks a text block, an HTML
 * description and a notes line. The text block holds the date, subject and instructor. On the
 * right sits an arrow icon. The instructor, description and notes each bind their visibility to
 * their own flag on the bound item, so a row shrinks to the parts that have content. Unlike the
 * header cells, no Height is set here.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
    public class CellViewEnrollMeeting : ViewCell
    {
        public CellViewEnrollMeeting()
        {

            Label dateLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Gray,
                FontSize = 10
            };
            // LocalDate is bound with no converter, so the text shown is exactly what the model
            // property yields, cut at the end if it is too wide.
            dateLabel.SetBinding(Label.TextProperty, nameof(EnrollMeeting.LocalDate));

            var subjectLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Skin.FontNameDefault,
                TextColor = Color.Black,
                FontSize = 16,
            };
            // Subject is the bold main line; tail truncation keeps it to the available width
            // instead of wrapping.
            subjectLabel.SetBinding(Label.TextProperty, nameof(EnrollMeeting.Subject));

            var instructorLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = 12,
            };
            instructorLabel.SetBinding(Label.TextProperty, nameof(EnrollMeeting.InstructorDescription));
            // IsInstructorVisible hides this line entirely when false, so the subject moves up
            // against whatever follows.
            instructorLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(EnrollMeeting.IsInstructorVisible));

            // Spacing 0 packs date, subject and instructor tightly as one heading block, apart
            // from the looser spacing of the outer column.
            StackLayout arrangeLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children =
                {
                    dateLabel,
                    subjectLabel,
                    instructorLabel,
                }
            };

            // The description goes through the custom HTML label, so the bound text is
            // treated as markup and not as plain text.
            var descriptionLabel = new LabelHtmlCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            descriptionLabel.SetBinding(Label.TextProperty, nameof(EnrollMeeting.Description));

            StackLayout labelLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    descriptionLabel,
                }
            };

            // Visibility is bound on the wrapping layout, not on the HTML label, so
            // IsDescriptionVisible hides the whole description block.
            labelLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(EnrollMeeting.IsDescriptionVisible));

            // The notes icon is a fixed 24 by 24 image loaded by file name from the platform's
            // bundled resources.
            Image imgNotes = new Image
            {
                WidthRequest = 24,
                HeightRequest = 24,
                Source = "ic_notes.png"
            };

            Label notesText = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 10
            };

            notesText.SetBinding(Label.TextProperty, nameof(EnrollMeeting.Notes));

            // Icon and text sit side by side, indented 15 on each side and 5 from the top, so the
            // notes read as a sub-line under the description.
            StackLayout layoutNotes = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 5, 15, 0),
                Children =
                {
                    imgNotes,
                    notesText
                }
            };

            // IsNotesVisible controls the icon and text together, so an empty note never leaves a
            // lone icon.
            layoutNotes.SetBinding(VisualElement.IsVisibleProperty, nameof(EnrollMeeting.IsNotesVisible));

            // The vertical column stacks the heading block, description and notes in that order;
            // any of the last two, or the instructor line, may be hidden.
            StackLayout cellLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    arrangeLayout,
                    labelLayout,
                    layoutNotes
                }
            };

            // The horizontal row gives the content column the expanding width and puts the fixed
            // 38 by 38 arrow, centred vertically, at the right edge.
            StackLayout mainLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 10, 10, 10),
                Children = {

                    cellLayout,

                    new Image
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Source = ImageSource.FromFile("ic_arrow_right.png"),
                        HeightRequest = 38,
                        WidthRequest = 38,
                        Aspect = Aspect.AspectFit
                    }
                }
            };

            View = mainLayout;
        }
    }
}
