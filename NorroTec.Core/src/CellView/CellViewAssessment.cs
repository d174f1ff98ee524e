/*
 * Shows one Assessment as a list cell: a card view whose texts and status color are bound to the
 * Assessment, plus a course icon that is loaded asynchronously each time the binding context
 * changes. Clicks on the card are forwarded to delegateCellViewAssessment together with the bound
 * Assessment.
 */
using System;
using NorroTec.Core.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.View;

namespace NorroTec.Core.CellView
{
    public class CellViewAssessment : ViewCell
    {
        public interface ICellViewAssessment
        {
            void CellViewAssessmentOnClick(Assessment assessment);
        }

        /// <summary>
        /// Set by the owner after construction; while it is null, clicks are ignored.
        /// </summary>
        public ICellViewAssessment delegateCellViewAssessment { get; set; }
        protected AssessmentCardView assessmentCardView;

        public CellViewAssessment()
        {
            assessmentCardView = new AssessmentCardView();

            // The binding paths are relative to BindingContext, so they resolve once the list
            // assigns an Assessment to the cell.
            assessmentCardView.SetBinding(AssessmentCardView.ClassDescriptionProperty, nameof(Assessment.ClassDescription));
            assessmentCardView.SetBinding(AssessmentCardView.CourseShortNameProperty, nameof(Assessment.CourseShortName));
            assessmentCardView.SetBinding(AssessmentCardView.DateFormattedProperty, nameof(Assessment.DateFormatted));
            assessmentCardView.SetBinding(AssessmentCardView.StatusColorProperty, nameof(Assessment.StatusColor));
            assessmentCardView.SetBinding(AssessmentCardView.UserNameProperty, nameof(Assessment.UserNameWithEnrollmentID));
            assessmentCardView.OnClick += AssessmentCardView_OnClick;

            View = assessmentCardView;
        }

        void AssessmentCardView_OnClick(object sender, EventArgs e)
        {
            // The as cast gives null for a context of any other type, and the click is then
            // dropped instead of throwing.
            var assessment = (BindingContext as Assessment);

            if (delegateCellViewAssessment != null && assessment != null)
            {
                delegateCellViewAssessment.CellViewAssessmentOnClick(assessment);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            LoadImages();
        }

        protected virtual void LoadImages()
        {
            var bindingContext = BindingContext as Assessment;

            if (bindingContext != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var server = new DataServer().GetServer();
                    // The URL is built as the server instance, a slash, then CourseIconUrl.
                    var imageSource = await ImageUtility.SourceAsync($"{Utility.GetServerInstance(server, false, true)}/{bindingContext.CourseIconUrl}");

                    // Cells are recycled. If the context changed while the image was loading, this
                    // result belongs to the old item and is discarded so it cannot overwrite the
                    // newer icon.
                    if (!ReferenceEquals(BindingContext, bindingContext))
                    {
                        return;
                    }

                    // A null result falls back to the bundled ic_course.png.
                    assessmentCardView.CourseIcon = imageSource ?? "ic_course.png";
                });
            }
        }
    }
}
