/*
 * Builds the cell's content from the type of its BindingContext. An EnrollAssessment gets an
 * EnrollAssessmentCardView, an EnrollClass gets an EnrollClassCardView, and any other value leaves
 * View as it was. The card is built in OnBindingContextChanged rather than the constructor,
 * because the type is known only once a context arrives, and a new card is made on every context
 * change. Both card kinds send OnClick to one handler. That handler checks the context type again
 * and calls the matching method on the optional delegate.
 */
using System;

using Xamarin.Forms;
using NorroTec.Core.Model;
using NorroTec.Core.View;
using static NorroTec.Core.CellView.CellViewCourseOffline;

namespace NorroTec.Core.CellView
{
    public class CellViewEnrollClass : ViewCell
    {
        public interface ICellViewEnrollClass
        {
            void EnrollAssessmentCardViewOnClick(EnrollAssessment enrollAssessment);

            void EnrollClassHistoryCardViewOnClick(EnrollClass enrollClassHistory);
        }

        /// <summary>
        /// It may stay null, and clicks are then ignored.
        /// </summary>
        public ICellViewEnrollClass delegateCellViewEnrollClass { get; set; }

        /// <summary>
        /// Left empty on purpose: a new cell has no View until its first BindingContext arrives.
        /// </summary>
        public CellViewEnrollClass()
        {
        }

        protected override void OnBindingContextChanged()
        {
            // The base call runs first, so the usual BindingContextChanged notification still
            // happens before the content is replaced.
            base.OnBindingContextChanged();

            // The assessment test comes first, so a context that passes both tests gets the
            // assessment card.
            if (this.BindingContext is EnrollAssessment)
            {
                EnrollAssessmentCardView enrollCardView = new EnrollAssessmentCardView();
                // These paths are relative names on the cell's context, such as AssessmentID and
                // ScoreFormatted, and they resolve once the card becomes the cell's View.
                enrollCardView.SetBinding(EnrollAssessmentCardView.AssessmentIDProperty, "AssessmentID");
                enrollCardView.SetBinding(EnrollAssessmentCardView.DescriptionProperty, "Description");
                enrollCardView.SetBinding(EnrollAssessmentCardView.StatusNameProperty, "StatusName");
                enrollCardView.SetBinding(EnrollAssessmentCardView.StatusColorProperty, "StatusColor");
                enrollCardView.SetBinding(EnrollAssessmentCardView.PassingScoreFormattedProperty, "PassingScoreFormatted");
                enrollCardView.SetBinding(EnrollAssessmentCardView.ScoreFormattedProperty, "ScoreFormatted");
                enrollCardView.SetBinding(EnrollAssessmentCardView.AdditionalInformationProperty, "AdditionalInformation");

                // The subscription is made on the new card. A reused cell gets a fresh card each
                // time and drops the previous one when View is replaced.
                enrollCardView.OnClick += EnrollCardView_OnClick;

                View = enrollCardView;
            }
            else if (this.BindingContext is EnrollClass)
            {
                // The class card binds status, profit percent and its colours, date, and
                // certificate flag from the EnrollClass properties named below.
                EnrollClassCardView enrollCardView = new EnrollClassCardView();

                enrollCardView.SetBinding(EnrollClassCardView.ClassNameProperty, "ClassDescription");
                enrollCardView.SetBinding(EnrollClassCardView.StatusNameProperty, "EnrollmentStatusDescription");
                enrollCardView.SetBinding(EnrollClassCardView.StatusColorProperty, "EnrollmentStatusColor");
                enrollCardView.SetBinding(EnrollClassCardView.PercentValueProperty, "ProfitPercentFormatted");
                enrollCardView.SetBinding(EnrollClassCardView.PercentColorProperty, "ProfitColor");
                enrollCardView.SetBinding(EnrollClassCardView.PercentTextColorProperty, "ProfitTextColor");
                enrollCardView.SetBinding(EnrollClassCardView.DateFormattedProperty, "DateFormatted");
                enrollCardView.SetBinding(EnrollClassCardView.HasCertificateProperty, "HasCertificate");

                enrollCardView.OnClick += EnrollCardView_OnClick;
                View = enrollCardView;

                TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += (sender, e) =>
                {
                };

                View.GestureRecognizers.Add(tapGesture);
            }
        }

        /// <summary>
        /// Routes a card click by the context's current type. The `as` casts mean that a null
        /// context, or one of another type, calls nothing.
        /// </summary>
        private void EnrollCardView_OnClick(object sender, EventArgs e)
        {
            // The context is read at click time, so the delegate always receives the object the
            // cell shows now.
            EnrollAssessment enrollAssessment = this.BindingContext as EnrollAssessment;
            if (enrollAssessment != null)
            {
                if (this.delegateCellViewEnrollClass != null && enrollAssessment != null)
                {
                    this.delegateCellViewEnrollClass.EnrollAssessmentCardViewOnClick(enrollAssessment);
                }
            }
            else
            {
                // Reached only when the context is not an EnrollAssessment.
                EnrollClass enrollClassHistory = this.BindingContext as EnrollClass;
                if (enrollClassHistory != null)
                {
                    if (this.delegateCellViewEnrollClass != null && enrollClassHistory != null)
                    {
                        this.delegateCellViewEnrollClass.EnrollClassHistoryCardViewOnClick(enrollClassHistory);
                    }
                }
            }
        }
    }
}
