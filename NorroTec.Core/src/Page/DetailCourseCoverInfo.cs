/*
 * Shows a scrollable page of cover information for one course: a coloured header with the course
 * short name, followed by sections filled in after an asynchronous load. The constructor stores
 * the course, builds the layout and starts LoadData. LoadData fetches the cover info on a started
 * task and appends a section through AddInfo for each field that is not blank. AddInfo sets
 * existInfo; when nothing was added, LoadData shows a not-found label instead. Failures show an
 * alert.
 */
using System;
using System.Threading.Tasks;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using NorroTec.Core.Utils;
using Xamarin.Forms;
using NorroTec.Core.Custom;

namespace NorroTec.Core.Page
{
    public class DetailCourseCoverInfo : ContentPageBase
    {

        /// <summary>
        /// GetInstance checks this controller first. A custom registration there replaces direct
        /// construction.
        /// </summary>
        private static readonly InstancesController<DetailCourseCoverInfo> ictrl = new InstancesController<DetailCourseCoverInfo>();

        protected Model.Course course;

        /// <summary>
        /// Becomes true once AddInfo adds a section. After the four AddInfo calls, LoadData reads
        /// it to decide whether to show the not-found label.
        /// </summary>
        protected bool existInfo;

        /// <summary>
        /// Holds the loaded sections, placed under the header inside the scroll view.
        /// </summary>
        protected StackLayout layContent;

        /// <summary>
        /// Constructs this class unless the controller has a custom registration, which then
        /// receives index 0 and the course.
        /// </summary>
        public static DetailCourseCoverInfo GetInstance(Model.Course course)
        {
            if (!ictrl.HasCustom())
            {
                return new DetailCourseCoverInfo(course);
            }

            return ictrl.GetInstance(0, course);
        }

        [IoCConstructor]
        protected DetailCourseCoverInfo(Model.Course course)
        {
            // Stored before PreInit and Initialize because Initialize reads course.CourseShortName
            // and LoadData reads course.CourseID. A null course therefore fails inside Initialize.
            this.course = course;

            PreInit();
            Initialize();

            // Records the page view with the course ID under the key "CourseId".
            TrackAppPage("DetailCourseCoverInfo", course.CourseID, "CourseId");
        }

        protected virtual void PreInit()
        {
            this.BackgroundColor = Color.White;
            this.Title = AppResource.MoreInformation;
        }

        protected virtual void Initialize()
        {
            // The header band takes its background and text colours from the current
            // customization's navigation bar settings.
            Customization customization = CustomizationApp.GetCustomization();

            this.layContent = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15),
                BackgroundColor = Color.White
            };

            var scroll = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0),
                    Children = {
                        new StackLayout() {
                            HorizontalOptions=LayoutOptions.FillAndExpand,
                            Padding = new Thickness(15),
                            BackgroundColor=customization.NavigationBarBackgroundColor,
                            Children = {
                                new Label {
                                    // MaxLines = 1 keeps a long short name to a single line in the
                                    // header.
                                    Margin=new Thickness(0, 10, 0, 0),
                                    FontAttributes=FontAttributes.Bold,
                                    FontSize=22,
                                    MaxLines=1,
                                    Text=course.CourseShortName,
                                    TextColor=customization.NavigationBarTextColor,
                                }
                            }
                        },
                        layContent,
                    }
                }
            };

            this.createLayout(scroll);

            // LoadData is async void, so Initialize and the constructor return before the data
            // arrives. The sections are added to layContent later.
            LoadData();
        }

        protected void AddInfo(string title, string description)
        {
            // The null-conditional Trim makes null, empty and whitespace-only descriptions all
            // count as empty. For example, "   " trims to "" and adds nothing.
            if (!string.IsNullOrEmpty(description?.Trim()))
            {
                // Each section is a bold title of size 18 with a top margin of 18, followed by the
                // untrimmed description in a LabelHtmlCustom.
                this.layContent.Children.Add(new StackLayout
                {
                    Children = {
                        new Label {
                            Margin=new Thickness(0, 18, 0, 0),
                            FontAttributes=FontAttributes.Bold,
                            FontSize=18,
                            Text=title,
                          },
                          new LabelHtmlCustom {
                              Text=description,
                            }
                    },
                });

                this.existInfo = true;
            }
        }

        protected virtual async void LoadData()
        {
            try
            {
                IsLoading = true;

                // A null result skips all four sections, so existInfo stays false and the
                // not-found label is shown.
                var cci = await getTaskCourseCoverInfo();

                if (cci != null)
                {
                    // Sections appear in this fixed order, each one only when its text is not
                    // blank.
                    AddInfo(AppResource.Objectives, cci.Objectives);
                    AddInfo(AppResource.ProgramContent, cci.Program);
                    AddInfo(AppResource.Bibliografy, cci.Bibliografy);
                    AddInfo(AppResource.TargetAudience, cci.Audience);
                }

                // Reached when cci was null or all four fields were blank. A failed fetch jumps to
                // the catch blocks instead and shows no label.
                if (!existInfo)
                {
                    this.layContent.Children.Add(new StackLayout()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children = {
                            new Label {
                                        HorizontalOptions=LayoutOptions.FillAndExpand,
                                        VerticalOptions=LayoutOptions.FillAndExpand,
                                        HorizontalTextAlignment=TextAlignment.Center,
                                        VerticalTextAlignment=TextAlignment.Center,
                                        Text=AppResource.DataNotFound,
                            },
                        }
                    });
                }
            }
            catch (ExceptionBase ex)
            {
                // ExceptionBase text is shown as it is; web failures and other errors get fixed
                // connection and generic messages.
                await DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
            }
            catch (System.Net.WebException ex)
            {
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                // Clears the loading state on every path, including failures.
                IsLoading = false;
            }
        }

        private async Task<CourseCoverInfo> getTaskCourseCoverInfo()
        {
            // The synchronous server lookup and API call run inside a started task. Any exceptions
            // from them surface at the await in LoadData.
            return await Task.Factory.StartNew(() =>
            {
                ApiCourse apiCourse = new ApiCourse(getServer());
                // Uses the stored authentication ticket and the page's course ID.
                return apiCourse.GetCourseCoverInfo(new DataAuthentication().GetAuthentication().Ticket, this.course.CourseID);
            });
        }
    }
}
