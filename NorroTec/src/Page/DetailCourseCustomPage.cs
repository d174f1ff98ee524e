/*
 * Changes how the course detail page loads its courses: getTaskCourse runs a blocking
 * ApiCourseCustom call on a background task. The call uses the inherited server and the stored
 * authentication ticket, and forwards courseId, enrollmentId and the inherited
 * isTrackOrGamification flag together with fixed remaining arguments.
 */
using NorroTec.Api;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.Page;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NorroTec.Page
{
    public class DetailCourseCustomPage : DetailCoursePage
	{
        public DetailCourseCustomPage() { }

        public DetailCourseCustomPage(Course course, EnrollClass enrollClass, bool showListClass, bool isTrackOrGamification = false) : base(course, enrollClass, showListClass, isTrackOrGamification) { }

        protected async override Task<List<Course>> getTaskCourse(int courseId, int? enrollmentId)
		{
			return await Task.Factory.StartNew(() =>
			{
				var courseCustom = new ApiCourseCustom(server);
				return courseCustom.GetListAllEnrollments(new DataAuthentication().GetAuthentication().Ticket, courseId, enrollmentId, null, null, 0, 999, null, isTrackOrGamification, 0, 0, "CURSOSLIVRESAPP");
			});
		}
    }
}
