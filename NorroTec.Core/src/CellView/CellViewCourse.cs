/*
 * Shows a Course as a card in a list row. The constructor binds the card's properties by name to
 * the context's fields, and forwards card events for detail, open, download and certificate to an
 * optional delegate, passing the course and, for the last three, its last enrollment. On each
 * rebinding the course icon is fetched asynchronously from the configured server and applied only
 * if the row is still bound to the same course.
 */
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.View;
using System;
using NorroTec.Core.Base;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace NorroTec.Core.CellView
{
    public class CellViewCourse : ViewCell
    {
        /// <summary>
        /// Callbacks implemented by the list's owner; each receives the bound course, and all but
        /// ShowDetailCourse also receive its LastEnroll.
        /// </summary>
        public interface ICellViewCourse
        {
            void ShowDetailCourse(Course course);
            void CourseClick(Course course, EnrollClass enrollClass);
            void CourseAskDownload(Course course, EnrollClass enrollClass);
            void CourseCertificate(Course course, EnrollClass enrollClass);
        }

        protected CourseCardView courseCardView;

        /// <summary>
        /// While this is null, every card event is ignored, because each handler checks it first.
        /// </summary>
        public ICellViewCourse delegateCellViewCourse { get; set; }

        public CellViewCourse()
        {
            this.courseCardView = new CourseCardView();
            // Binding paths are property names resolved against the BindingContext, so renaming
            // one of those properties breaks the matching card field without a compile error.
            this.courseCardView.SetBinding(CourseCardView.CourseNameProperty, "CourseShortName");
            this.courseCardView.SetBinding(CourseCardView.CategoryNameProperty, "SubCategoryDescription");
            this.courseCardView.SetBinding(CourseCardView.StatusNameProperty, "StatusDescription");
            this.courseCardView.SetBinding(CourseCardView.StatusColorProperty, "StatusColor");
            this.courseCardView.SetBinding(CourseCardView.CanDownloadProperty, "CanDownload");
            this.courseCardView.SetBinding(CourseCardView.LastEnrollIDProperty, "LastEnrollID");
            this.courseCardView.SetBinding(CourseCardView.DownloadIconProperty, "DownloadIcon");
            this.courseCardView.SetBinding(CourseCardView.PublishedBaseDirProperty, "PublishedBaseDir");
            this.courseCardView.SetBinding(CourseCardView.HasCertificateProperty, "HasCertificate");

            this.courseCardView.OnShowDetailClicked += courseCardView_OnShowDetailClicked;
            this.courseCardView.OnClick += courseCardView_OnClick;
            this.courseCardView.OnAskDownload += CourseCardView_OnAskDownload;
            this.courseCardView.OnCertificate += CourseCardView_OnCertificate;

            this.View = this.courseCardView;

            this.View.GestureRecognizers.Add(new TapGestureRecognizer());
        }

        private void courseCardView_OnShowDetailClicked(object sender, EventArgs e)
        {
            if (this.delegateCellViewCourse != null)
            {
                // The direct cast throws if the context is not a Course, unlike LoadImages, which
                // checks the type first.
                Course Item = (Course)this.BindingContext;
                this.delegateCellViewCourse.ShowDetailCourse(Item);
            }
        }

        private void courseCardView_OnClick(object sender, EventArgs e)
        {
            if (this.delegateCellViewCourse != null)
            {
                Course Item = (Course)this.BindingContext;
                this.delegateCellViewCourse.CourseClick(Item, Item.LastEnroll);
            }
        }

        private void CourseCardView_OnAskDownload(object sender, EventArgs e)
        {
            if (this.delegateCellViewCourse != null)
            {
                Course Item = (Course)this.BindingContext;
                this.delegateCellViewCourse.CourseAskDownload(Item, Item.LastEnroll);
            }
        }

        private void CourseCardView_OnCertificate(object sender, EventArgs e)
        {
            if (this.delegateCellViewCourse != null)
            {
                Course Item = (Course)this.BindingContext;
                this.delegateCellViewCourse.CourseCertificate(Item, Item.LastEnroll);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            this.LoadImages();
        }

        /// <summary>
        /// Subclasses can override this; it runs on every BindingContext change.
        /// </summary>
        protected virtual void LoadImages()
        {
            var bindingContext = this.BindingContext;
            if (bindingContext is Course)
            {
                var c = bindingContext as Course;
                // The work is queued on the main thread, and the code after the awaited load sets
                // the card icon from there.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The icon address is the server URL, a slash, then CourseIconUrl; for
                    // example, server URL U and icon path img/a.png give U/img/a.png.
                    var serverUrl = Utility.GetServerInstance((new DataServer()).GetServer(), false, true);
                    var source = await ImageUtility.SourceAsync($"{serverUrl}/{c.CourseIconUrl}");
                    // A load that ends after the cell was rebound leaves the icon alone.
                    if (!ReferenceEquals(this.BindingContext, c))
                        return;
                    // Falls back to the bundled default icon when no image source is returned.
                    this.courseCardView.CourseIcon = source ?? "ic_course.png";
                });
            }
        }
    }
}
