/*
 * Shows a course enrollment: a header with the course description and an optional map button, a
 * grid of status and dates, and one card per event. The constructor sets the title and builds the
 * empty layout. LoadData then fetches the enrollment from the server and fills the description,
 * the grid rows and the event cards. Map taps push a map page for either the enrollment address or
 * one event's address. ShowDetail lays a fading text overlay over the page; the back button or a
 * background tap closes it through CloseDetail, and IsDetailVisible records whether it is open.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using NorroTec.Core.View;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
    /// <seealso cref="NorroTec.Core.Base.ContentPageBase" />
    public class EnrollInfoPage : ContentPageBase, ContentPageBase.ILayBackground, EnrollMeetingCardView.IEnrollMetting
    {
        /// <summary>
        /// The course supplies the title, description and map caption, and enrollmentID selects
        /// what the API returns.
        /// </summary>
        private Course course;
        private int enrollmentID;
        /// <summary>
        /// Stays null until LoadData gets a result; OpenMap reads its address.
        /// </summary>
        private EnrollInfo enrollInfo;


        private Label lblTitle;
        private Label lblDescription;
        /// <summary>
        /// Holds the map button and stays hidden until LoadData finds an enrollment address.
        /// </summary>
        private StackLayout layMap;
        /// <summary>
        /// Five auto-height rows in two columns that LoadData fills, so a row that gets no labels
        /// takes no space.
        /// </summary>
        private Grid grdOthers;
        private StackLayout layEnrollMeetingCard;

        /// <summary>
        /// The overlay built by ShowDetail; IsDetailVisible is true while it is shown and decides
        /// what the back button does.
        /// </summary>
        private Frame frmDetail;
        private bool IsDetailVisible;
        private static InstancesController<EnrollInfoPage> ictrl = new InstancesController<EnrollInfoPage>();

        /// <summary>
        /// Uses the controller's registered instance for index 0 when one exists, otherwise builds
        /// the page directly.
        /// </summary>
        public static EnrollInfoPage GetInstance()
        {
            if (!ictrl.HasCustom())
            {
                return new EnrollInfoPage();
            }
            return ictrl.GetInstance(0, null);
        }

        [IoCConstructor(0)]
        protected EnrollInfoPage()
        { }

        /// <summary>
        /// Same pattern with index 1, forwarding course and enrollment ID to the IoCConstructor(1)
        /// constructor.
        /// </summary>
        public static EnrollInfoPage GetInstance(Course course, int enrollmentID)
        {
            if (!ictrl.HasCustom())
            {
                return new EnrollInfoPage(course, enrollmentID);
            }
            return ictrl.GetInstance(1, course, enrollmentID);
        }

        [IoCConstructor(1)]
        protected EnrollInfoPage(Course course, int enrollmentID)
        {
            // The title comes from the course short name, then the layout is built and data
            // loading starts, and the page is tracked under the enrollment ID.
            PreInit(course.CourseShortName);
            Initialize(course, enrollmentID);
            TrackAppPage("EnrollInfoPage", enrollmentID, "EnrollmentId");
        }

        public virtual void PreInit(string title)
        {
            this.Title = title;
            this.BackgroundColor = Color.White;
        }

        /// <summary>
        /// Builds the whole layout with empty data controls, hands it to createLayout, and only
        /// then starts LoadData. LoadData is async void and is not awaited, so this method returns
        /// before any data arrives; the description, map button, grid and cards are filled in
        /// later.
        /// </summary>
        public virtual void Initialize(Course course, int enrollmentID)
        {
            this.course = course;
            this.enrollmentID = enrollmentID;

            lblTitle = new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                Text = course.Description
            };

            Image btnMap = new Image()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 28,
                WidthRequest = 28,
                Source = ImageSource.FromFile("ic_action_map_light.png")
            };

            layMap = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 28,
                WidthRequest = 35,
                IsVisible = false,
                Children =
                {
                    btnMap
                }
            };

            // Tap feedback: the icon drops to 0.6 opacity and fades back to full over 250 ms while
            // OpenMap runs.
            layMap.GestureRecognizers.Add(new TapGestureRecognizer((sender) => {
                btnMap.Opacity = 0.6;
                btnMap.FadeTo(1, 250);
                OpenMap();
            }));

            lblDescription = new Label()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
            };

            StackLayout layDetail = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 20, 10, 5),
                Spacing = 5,
                Children =
                {
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            lblTitle,
                            layMap,
                        }
                    },
                    new BoxView
                    {
                        HeightRequest = 1,
                        BackgroundColor = Color.FromHex("#4e4e4e")
                    },
                    lblDescription
                }
            };

            grdOthers = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(10, 5, 10, 0),
                RowSpacing = 3,
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Auto },
                    new ColumnDefinition{ Width = GridLength.Auto },
                }
            };


            Label lblTitSessions = new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Skin.FontNameDefault,
                FontSize = 16,
                TextColor = Skin.labelGrayColor,
                Text = AppResource.Events
            };

            StackLayout layHeaderItem = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White,
                Padding = new Thickness(10, 20, 20, 5),
                Children =
                {
                    lblTitSessions
                }
            };


            // LoadData adds the event cards, or a not-found message, to this layout.
            layEnrollMeetingCard = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 10,
                Padding = new Thickness(10, 5)
            };

            ScrollView scrollview = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        layDetail,
                        grdOthers,
                        layHeaderItem,
                        layEnrollMeetingCard,
                    }
                }
            };



            createLayout(scrollview);
            LoadData();
        }

        /// <summary>
        /// Pushes a map page for the selected event, using its address and its subject as the
        /// caption.
        /// </summary>
        public void lstEnrollMeeting_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            EnrollMeeting enrollMeeting = e.SelectedItem as EnrollMeeting;
            Navigation.PushAsync(MapPage.GetInstance(enrollMeeting.Address, enrollMeeting.Subject), true);
        }

        protected override bool OnBackButtonPressed()
        {
            // While the overlay is open, back closes it and returns true, so the page stays on the
            // stack.
            if (IsDetailVisible)
            {
                CloseDetail();
                return true;
            }

            return base.OnBackButtonPressed();
        }

        private async void LoadData()
        {
            try
            {
                // The finally block clears the indicator, so it goes off after success, after a
                // null result and after every caught error.
                IsLoading = true;
                // The server is resolved first because getTaskEnrollInfo builds its API client
                // from this.server.
                this.server = await getServerAsync();

                enrollInfo = await getTaskEnrollInfo();

                // On a null result the page keeps its empty layout and shows no alert.
                if (enrollInfo != null)
                {
                    lblDescription.Text = enrollInfo.ClassDescription;

                    this.layMap.IsVisible = enrollInfo.Address != null;

                    // The row is set per field, whatever the order the labels are added in: status
                    // 0, start date 1, create date 2, expire date 3, finalization date 4.
                    grdOthers.Children.Add(new Label
                    {
                        FontAttributes = FontAttributes.Bold,
                        Text = $"{AppResource.Status}:"
                    }, 0, 0);
                    grdOthers.Children.Add(new Label
                    {
                        Text = enrollInfo.Status
                    }, 1, 0);

                    // DateTime.MinValue counts as a missing date, and that row is left empty.
                    // Dates use the g format, which is the culture's short date plus short time.
                    if (enrollInfo.CreateDate != DateTime.MinValue)
                    {
                        grdOthers.Children.Add(new Label
                        {
                            FontAttributes = FontAttributes.Bold,
                            Text = $"{AppResource.CreateDate}:"
                        }, 0, 2);
                        grdOthers.Children.Add(new Label
                        {
                            Text = enrollInfo.CreateDate.ToString("g")
                        }, 1, 2);
                    }

                    if (enrollInfo.StartDate != DateTime.MinValue)
                    {
                        grdOthers.Children.Add(new Label
                        {
                            FontAttributes = FontAttributes.Bold,
                            Text = $"{AppResource.StartDate}:"
                        }, 0, 1);
                        grdOthers.Children.Add(new Label
                        {
                            Text = enrollInfo.StartDate.ToString("g")
                        }, 1, 1);
                    }

                    if (enrollInfo.ExpireDate != DateTime.MinValue)
                    {
                        grdOthers.Children.Add(new Label
                        {
                            FontAttributes = FontAttributes.Bold,
                            Text = $"{AppResource.ExpireDate}:"
                        }, 0, 3);
                        grdOthers.Children.Add(new Label
                        {
                            Text = enrollInfo.ExpireDate.ToString("g")
                        }, 1, 3);
                    }

                    if (enrollInfo.FinalizationDate != DateTime.MinValue)
                    {
                        grdOthers.Children.Add(new Label
                        {
                            FontAttributes = FontAttributes.Bold,
                            Text = $"{AppResource.FinalizationDate}:"
                        }, 0, 4);
                        grdOthers.Children.Add(new Label
                        {
                            Text = enrollInfo.FinalizationDate.ToString("g")
                        }, 1, 4);
                    }

                    // Each event becomes a card that calls back into this page; a null or empty
                    // list shows the not-found label instead.
                    if (enrollInfo.ListEnrollMeeting != null && enrollInfo.ListEnrollMeeting.Count > 0)
                    {
                        foreach (EnrollMeeting enrollMeeting in enrollInfo.ListEnrollMeeting)
                        {
                            layEnrollMeetingCard.Children.Add(new EnrollMeetingCardView(enrollMeeting, this));
                        }
                    }
                    else
                    {
                        layEnrollMeetingCard.Children.Add(new Label
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.StartAndExpand,
                            Text = AppResource.EventNotFound
                        });
                    }
                }

            }
            catch (ExceptionBase ex)
            {
                // The alerts are not awaited, so the finally block clears the indicator while an
                // alert may still be on screen.
                DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
            }
            catch (System.Net.WebException)
            {
                DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception)
            {
                DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Puts every meeting into one EnrollMeetingHeader group and returns a list with that
        /// single group.
        /// </summary>
        private List<EnrollMeetingHeader> SetupList(List<EnrollMeeting> listEnrollMeeting)
        {
            List<EnrollMeetingHeader> listRoot = new List<EnrollMeetingHeader>();
            EnrollMeetingHeader header = new EnrollMeetingHeader();
            header.AddRange(listEnrollMeeting);

            listRoot.Add(header);
            return listRoot;
        }

        private async System.Threading.Tasks.Task<EnrollInfo> getTaskEnrollInfo()
        {
            // Runs the synchronous GetEnrollInfo call on a separate task so the caller is not
            // blocked; any exception it throws comes back at the await in LoadData.
            return await System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ApiCourse api = new ApiCourse(this.server);
                return api.GetEnrollInfo(new DataAuthentication().GetAuthentication().Ticket, enrollmentID);
            });
        }

        public async void OpenMap()
        {
            // Depends on LoadData having set enrollInfo; the map button stays hidden until then.
            await this.Navigation.PushAsync(MapPage.GetInstance(enrollInfo.Address, course.CourseShortName), true);
        }

        private void CloseDetail()
        {
            // Removes the overlay added by ShowDetail and resets the state, so the back button
            // works as usual again.
            this.RemoveView();
            IsDetailVisible = false;
            this.frmDetail = null;
        }

        /// <summary>
        /// A background tap closes the overlay the same way the back button does.
        /// </summary>
        public void OnLayBackgroundClick()
        {
            CloseDetail();
        }

        /// <summary>
        /// Shows the detail.
        /// </summary>
        /// <param name="text">The text.</param>
        public void ShowDetail(string text)
        {
            StackLayout layDetail = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 20),
                BackgroundColor = Color.White,
                Children =
                {
                    new Label()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Text =    string.IsNullOrEmpty ( text ) ? AppResource.DataNotFound : text
                    }
                }
            };

            // The frame starts transparent, has a half-opacity black border and content 275 units
            // wide, and fades in over 500 ms.
            this.frmDetail = new Frame()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
                Padding = new Thickness(5, 5),
                Opacity = 0,
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 275,
                    Children =
                    {
                        layDetail
                    }
                }
            };

            this.frmDetail.FadeTo(1, 500);
            // Passes the page itself, which implements ILayBackground, so its OnLayBackgroundClick
            // closes the overlay.
            AddView(frmDetail, this);
            IsDetailVisible = true;
        }

        /// <summary>
        /// Map for a single event, captioned with the event's subject rather than the course short
        /// name.
        /// </summary>
        public async void OpenMap(EnrollMeeting enrollMeeting)
        {
            await this.Navigation.PushAsync(MapPage.GetInstance(enrollMeeting.Address, enrollMeeting.Subject), true);
        }
    }
}
