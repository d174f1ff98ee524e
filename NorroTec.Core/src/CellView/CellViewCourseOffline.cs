/*
 * Wraps a CourseCardView in a list cell and binds its name, category, status text, status colour
 * and icon to properties of the Course in the BindingContext. The card's detail event goes to
 * ShowDetailCourse and its general click goes to CourseClick on an optional delegate. When no
 * delegate is set, both events are ignored.
 */
using System;

using Xamarin.Forms;
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using NorroTec.Core.View;

namespace NorroTec.Core.CellView
{
    public class CellViewCourseOffline : ViewCell
    {
        public interface ICellViewCourse
        {
            void ShowDetailCourse(Course course);

            void CourseClick(Course course, EnrollClass enrollClass);
        }

        /// <summary>
        /// Both handlers read this at event time, so it can be assigned any time after
        /// construction.
        /// </summary>
        public ICellViewCourse delegateCellViewCourse { get; set; }

        public CellViewCourseOffline()
        {
            CourseCardView courseCardView = new CourseCardView();
            courseCardView.SetBinding(CourseCardView.CourseNameProperty, "CourseShortName");
            courseCardView.SetBinding(CourseCardView.CategoryNameProperty, "SubCategoryDescription");
            courseCardView.SetBinding(CourseCardView.StatusNameProperty, "StatusDescription");
            courseCardView.SetBinding(CourseCardView.StatusColorProperty, "StatusColor");
            courseCardView.SetBinding(CourseCardView.CourseIconProperty, "CourseIcon");

            courseCardView.OnShowDetailClicked += CourseCardView_OnShowDetailClicked;
            courseCardView.OnClick += CourseCardView_OnClick;

            View = courseCardView;
            View.GestureRecognizers.Add(new TapGestureRecognizer());
        }

        private void CourseCardView_OnShowDetailClicked(object sender, EventArgs e)
        {
            if (this.delegateCellViewCourse != null)
            {
                // A direct cast, which throws if the context is not a Course.
                var course = (Course)BindingContext;
                this.delegateCellViewCourse.ShowDetailCourse(course);
            }
        }

        private void CourseCardView_OnClick(object sender, EventArgs e)
        {
            if (this.delegateCellViewCourse != null)
            {
                var course = (Course)BindingContext;
                // The enroll passed along is whatever LastEnroll holds at the moment of the click.
                this.delegateCellViewCourse.CourseClick(course, course.LastEnroll);
            }
        }
    }
}
