/*
 * Shows a QR code picture with a scan button, reads a code through the platform IBarCodeScanner
 * service, and acts on the type the server assigns to that code. Read passes the scanned text to
 * QrCode, which checks the user's access period, resolves the code through getTaskQRCode and
 * switches on its type to one of the Open* handlers. Each getTask* method runs a blocking API call
 * inside a task, using the server field that QrCode fills once and a freshly read authentication
 * ticket. QrCode sets IsLoading; on its failure paths it clears it itself, while a dispatched
 * handler clears it in its finally block. All alerts are shown on ParentPage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Business;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
    public class QRCodePage : ContentPageBase
    {
        #region Field

        /// <summary>
        /// Shared by every QRCodePage; GetInstance asks it whether a custom registration should
        /// build the page.
        /// </summary>
        private static InstancesController<QRCodePage> ictrl = new InstancesController<QRCodePage>();

        /// <summary>
        /// Stays null unless a host page assigns ParentPage.
        /// </summary>
        ContentPageBase _parentPage;

        #endregion

        #region Properties

        public static string TitlePage
        {
            get { return AppResource.QRCodePage; }
        }

        public static string IconNamePage
        {
            get { return Utility.GetResourceNavigationBar("ic_qrcode_light.png", "ic_qrcode_dark.png"); }
        }

        public static string IconNameMenu
        {
            get { return "ic_qrcode_light.png"; }
        }

        public static string IconNameHome
        {
            get { return Utility.GetResourceHome("ic_qrcode_light.png", "ic_qrcode_dark.png"); }
        }

        /// <summary>
        /// Falls back to this page when no parent was assigned, so the alerts below always have a
        /// page to display on.
        /// </summary>
        public ContentPageBase ParentPage
        {
            get { return _parentPage ?? this; }
            set { _parentPage = value; }
        }

        #endregion

        #region Class Implemention

        /// <summary>
        /// Without a custom registration in ictrl a plain QRCodePage is created; otherwise ictrl
        /// builds it with index 0, the same index the IoCConstructor attribute gives the protected
        /// constructor.
        /// </summary>
        public static QRCodePage GetInstance()
        {
            if (!ictrl.HasCustom())
                return new QRCodePage();

            return ictrl.GetInstance(0, null);
        }

        #endregion

        #region Constructor

        [IoCConstructor(0)]
        protected QRCodePage()
        {
            // PreInit and Initialize are virtual and called from the constructor, so a subclass
            // override runs before that subclass's own constructor body and cannot rely on fields
            // that body sets.
            PreInit();
            Initialize();
            TrackAppPage(nameof(QRCodePage));
        }

        #endregion

        #region Methods

        public virtual void PreInit()
        {
            BackHome = true;
            Title = AppResource.QRCodePage;
            Icon = IconNamePage;
            BackgroundColor = Color.White;
        }

        public virtual void Initialize()
        {
            // Imagem
            Image image = new Image
            {
                WidthRequest = 200,
                HeightRequest = 200,
                Aspect = Aspect.AspectFit,
                Source = "qrcode.png"
                  
            };

            // Descrição
            Label descriptionLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = AppResource.QRCodeDescription,
            };

            Button button = new Button
            {
                BackgroundColor = Color.Green,
                TextColor = Skin.buttonWhiteColor,
                Margin = new Thickness(10, 50, 10, 10),
                Text = AppResource.QRCodeScan,
            };
            // The handler awaits nothing; Read is async void and continues on its own after the
            // click returns.
            button.Clicked += (sender, e) =>
            {
                Read();
            };

            StackLayout stackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(20),
                Spacing = 0,
                Children =
                {
                    image,
                    descriptionLabel,
                    button,
                }
            };

            // Wrapped in a ScrollView so the stacked image, label and button can scroll when they
            // exceed the screen height.
            createLayout(new ScrollView() { Content = stackLayout });
        }

        protected virtual async void Read()
        {
            // The scanned text is passed on as is; a null or empty result is handled in QrCode,
            // which then only clears IsLoading.
            var result = await DependencyService.Get<IBarCodeScanner>().Scan();

            QrCode(result);
        }

        protected async void QrCode(string code)
        {
            // Set before the access check; from here clearing it is left to whichever branch ends
            // the scan.
            IsLoading = true;

            try
            {
                // When the access period is not valid the method returns without showing an alert.
                if (!(await UserBase.GetInstance().IsAccessPeriodValid()))
                    return;

                if (!string.IsNullOrEmpty(code))
                {
                    // The server is looked up once and kept for later scans; every getTask* method
                    // reads this field, so it must be set before them.
                    if (server == null)
                        server = await getServerAsync();

                    QRCode qrCode = await getTaskQRCode(code);

                    if (qrCode != null)
                    {
                        // The Open* handlers are async void and not awaited, so QrCode returns as
                        // soon as one starts and IsLoading stays true until that handler's finally
                        // block clears it. Only the Invalid and None cases, and a null QRCode,
                        // clear it here.
                        switch (qrCode.Type)
                        {
                            case TypeQRCode.Course:
                                OpenCourse(qrCode.Content);
                                break;
                            case TypeQRCode.Document:
                                OpenDocument(qrCode.Content);
                                break;
                            case TypeQRCode.Presence:
                                OpenPresence(qrCode.Content);
                                break;
                            case TypeQRCode.Miles:
                                OpenMiles(qrCode.Content);
                                break;
                            case TypeQRCode.Game:
                                OpenGame(qrCode.Content);
                                break;
                            case TypeQRCode.Custom:
                                OpenCustom(qrCode.Content);
                                break;
                            case TypeQRCode.Invalid:
                                // A FailMessage sent with the code takes precedence; a null or
                                // empty one falls back to QrCodeInvalid here and to QRCodeNoAction
                                // in the None case.
                                await ParentPage.DisplayAlert(AppResource.QRCodeTitleFail, string.IsNullOrEmpty(qrCode.FailMessage) ? AppResource.QrCodeInvalid : qrCode.FailMessage, AppResource.OK);

                                IsLoading = false;
                                break;
                            case TypeQRCode.None:
                                await ParentPage.DisplayAlert(AppResource.QRCodeTitleFail, string.IsNullOrEmpty(qrCode.FailMessage) ? AppResource.QRCodeNoAction : qrCode.FailMessage, AppResource.OK);

                                IsLoading = false;
                                break;
                        }
                    }
                    else
                    {
                        await ParentPage.DisplayAlert(AppResource.QRCodeTitleFail, AppResource.QrCodeInvalid, AppResource.OK);

                        IsLoading = false;
                    }
                }
                else
                    IsLoading = false;
            }
            catch (ExceptionBase exception)
            {
                // Catch order matters: ExceptionBase shows its own message, WebException a
                // connection alert, and any other exception a generic alert; each one ends the
                // scan and clears IsLoading.
                await ParentPage.DisplayAlert(AppResource.Error, exception.Message, AppResource.OK);

                IsLoading = false;
            }
            catch (System.Net.WebException exception)
            {
                await ParentPage.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);

                IsLoading = false;
            }
            catch (System.Exception exception)
            {
                await ParentPage.DisplayAlert(AppResource.Authentication, AppResource.ErrorGenericMessage, AppResource.OK);

                IsLoading = false;
            }
        }

        protected virtual async void OpenCourse(string content)
        {
            try
            {

                // Content is split on ':' and the second part is the id; for example prefix:42
                // gives courseId 42. Content without ':' makes the index throw, which the last
                // catch turns into a generic alert.
                int courseId = Utility.ValInt(content.Split(':')[1]);

                List<Course> courses = await getTaskCourses(courseId);

                // Only the first course of the list is used, together with its LastEnroll.
                if (courses != null && courses.Count > 0)
                {
                    var courseBusiness = CourseBusiness.GetInstance(ParentPage);

                    EnrollClass enroll = courses[0].LastEnroll;

                    Course course = courses[0];

                    // The restriction alert is shown only when the last enrollment has a non-empty
                    // NotEnrollMessage and its status code is none of AP, RP, EX, NV, BL or X;
                    // otherwise, including when there is no enrollment, the course is opened.
                    if (enroll != null &&
                        !string.IsNullOrEmpty(enroll.NotEnrollMessage) &&
                        !enroll.EnrollmentStatusCode.Equals("AP") &&
                        !enroll.EnrollmentStatusCode.Equals("RP") &&
                        !enroll.EnrollmentStatusCode.Equals("EX") &&
                        !enroll.EnrollmentStatusCode.Equals("NV") &&
                        !enroll.EnrollmentStatusCode.Equals("BL") &&
                        !enroll.EnrollmentStatusCode.Equals("X"))
                    {
                        // Replace collapses the doubled period when the message already ends with
                        // one: "Closed." is formatted as "Closed.. " followed by MoreDetail, and
                        // becomes "Closed. " followed by MoreDetail.
                        await ParentPage.DisplayAlert(AppResource.Restriction, string.Format("{0}. {1}", enroll.NotEnrollMessage.Trim(), AppResource.MoreDetail).Replace("..", "."), AppResource.OK);
                    }
                    else
                    {
                        // Stops unless opening created an enrollment. The enrollment is then
                        // opened with the enroll ID that courseBusiness holds after OpenCourse,
                        // not with the local enroll variable.
                        if (await courseBusiness.OpenCourse(course, enroll) != CourseBusiness.CourseBusinessAction.CreateEnrollmentSuccess) return;

                        await courseBusiness.OpenEnrollment(course, courseBusiness.enroll.EnrollID);
                    }
                }
                else
                    await ParentPage.DisplayAlert(AppResource.QRCodeTitleFail, AppResource.CourseNotFound, AppResource.OK);

            }
            catch (ExceptionBase exception)
            {
                await ParentPage.DisplayAlert(AppResource.Error, exception.Message, AppResource.OK);
            }
            catch (System.Net.WebException exception)
            {
                await ParentPage.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (System.Exception exception)
            {
                await ParentPage.DisplayAlert(AppResource.Authentication, AppResource.ErrorGenericMessage, AppResource.OK);

            }
            finally
            {
                // Runs on every path, including the early return above, so the IsLoading that
                // QrCode left set is cleared here.
                IsLoading = false;
            }
        }

        protected virtual async void OpenDocument(string content)
        {
            try
            {
                // Uses the same prefix:id layout as course content.
                int documentId = Utility.ValInt(content.Split(':')[1]);

                List<DocumentLibrary> documents = await getTaskDocuments(documentId);

                if (documents != null && documents.Count > 0)
                {
                    // Only the first document returned is opened, through a LibraryBusiness
                    // obtained for ParentPage.
                    var document = documents[0];

                    LibraryBusiness.GetInstance(ParentPage).Open(document);
                }
                else
                    await ParentPage.DisplayAlert(AppResource.QRCodeTitleFail, AppResource.DocumentNotFound, AppResource.OK);

            }
            catch (ExceptionBase exception)
            {
                await ParentPage.DisplayAlert(AppResource.Error, exception.Message, AppResource.OK);
            }
            catch (System.Net.WebException exception)
            {
                await ParentPage.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (System.Exception exception)
            {
                await ParentPage.DisplayAlert(AppResource.Authentication, AppResource.ErrorGenericMessage, AppResource.OK);

            }
            finally
            {
                IsLoading = false;
            }
        }

        protected virtual async void OpenPresence(string content)
        {
            try
            {
                // Content holds three ';'-separated key:value segments; for a:5;b:7;c:3 the second
                // and third segments give classId 7 and meetingId 3. Fewer segments make an index
                // throw, ending in the generic alert.
                var contents = content.Split(';');

                int bookId = Utility.ValInt(contents[0].Split(':')[1]);

                int classId = Utility.ValInt(content.Split(';')[1].Split(':')[1]);

                int meetingId = Utility.ValInt(content.Split(';')[2].Split(':')[1]);

                Result result = await getTaskPresense(classId, meetingId);

                // A null result and a Success of false both end in the failure alert; the server
                // Message is used only when a result exists and its message is non-empty.
                if (result != null && result.Success)
                    await ParentPage.DisplayAlert(AppResource.QRCodeTitleSuccess, AppResource.PresenceSuccess, AppResource.OK);
                else
                    await ParentPage.DisplayAlert(AppResource.QRCodeTitleFail, result != null && !string.IsNullOrEmpty(result.Message) ? result.Message : AppResource.PresenceFailGeneric, AppResource.OK);

            }
            catch (ExceptionBase exception)
            {
                await ParentPage.DisplayAlert(AppResource.Error, exception.Message, AppResource.OK);
            }
            catch (System.Net.WebException exception)
            {
                await ParentPage.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (System.Exception exception)
            {
                await ParentPage.DisplayAlert(AppResource.Authentication, AppResource.ErrorGenericMessage, AppResource.OK);

            }
            finally
            {
                IsLoading = false;
            }
        }

        protected virtual async void OpenMiles(string content)
        {
            try
            {

            }
            finally
            {
                IsLoading = false;
            }
        }

        protected virtual async void OpenGame(string content)
        {
            try
            {

            }
            finally
            {
                IsLoading = false;
            }
        }

        protected virtual async void OpenCustom(string content)
        {
            try
            {
                // Custom codes get the same no-action alert as TypeQRCode.None, without reading
                // content.
                await ParentPage.DisplayAlert(AppResource.QRCodeTitleFail, AppResource.QRCodeNoAction, AppResource.OK);
            }
            catch (ExceptionBase exception)
            {
                await ParentPage.DisplayAlert(AppResource.Error, exception.Message, AppResource.OK);
            }
            catch (System.Net.WebException exception)
            {
                await ParentPage.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (System.Exception exception)
            {
                await ParentPage.DisplayAlert(AppResource.Authentication, AppResource.ErrorGenericMessage, AppResource.OK);

            }
            finally
            {
                IsLoading = false;
            }
        }

        #endregion

        #region Task

        /// <summary>
        /// StartNew runs the blocking ApiQRCode call as a task so the awaiting code on the UI side
        /// is not blocked; the ticket is read from DataAuthentication on every call.
        /// </summary>
        protected virtual async Task<QRCode> getTaskQRCode(string code)
        {
            QRCode result = await Task.Factory.StartNew(() =>
            {
                var api = new ApiQRCode(server);
                return api.GetQRCode(new DataAuthentication().GetAuthentication().Ticket, code);
            });
            return result;
        }

        protected virtual async Task<List<Course>> getTaskCourses(int courseId)
        {
            List<Course> result = await Task.Factory.StartNew(() =>
            {
                var api = new ApiCourse(server);
                return api.GetListAllEnrollments(new DataAuthentication().GetAuthentication().Ticket, courseId, null, null, null, 0, 1, null, false, 0, 0);
            });
            return result;
        }

        protected virtual async Task<List<DocumentLibrary>> getTaskDocuments(int documentId)
        {
            List<DocumentLibrary> result = await Task.Factory.StartNew(() =>
            {
                var api = new ApiDocumentsLibrary(server);
                // documentId is passed as the last argument, with SortByPublishDate from
                // SortLibraryPage's enum as the sort field.
                return api.GetListDocumentLibrary(new DataAuthentication().GetAuthentication().Ticket, null, null, SortLibraryPage.SortLibraryField.SortByPublishDate, 0, 1, null, documentId);
            });
            return result;
        }

        protected virtual async Task TaskSaveHit(bool isBroadcast, int documentId, double percentage)
        {
            await Task.Factory.StartNew(() =>
            {
                var api = new ApiDocumentsLibrary(server);
                api.SaveHit(new DataAuthentication().GetAuthentication().Ticket, isBroadcast, documentId, percentage);
            });
        }

        protected virtual async Task<Result> getTaskPresense(int classId, int meetingId)
        {
            Result result = await Task.Factory.StartNew(() =>
            {
                var api = new ApiCourse(server);
                // The Result returned carries Success and an optional Message, both read by
                // OpenPresence.
                return api.SavePresence(new DataAuthentication().GetAuthentication().Ticket, classId, meetingId);
            });
            return result;
        }

        #endregion
    }
}
