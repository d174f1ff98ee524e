/*
 * Runs course enrollment and course opening for a page. Server calls go through background tasks,
 * and results come back as CourseBusinessAction values, alerts on the owning page, and pushed
 * pages. OpenCourse is the main entry point: it enrolls directly, asks for approval, opens the
 * class list, or hands an existing enrollment to OpenEnrollment. OpenEnrollment sends web,
 * assisted and video types on to OpenEnrollmentWeb. When a local EnrollState record exists,
 * OpenEnrollmentWeb starts an embedded web server whose SendResponse serves course files and saves
 * or loads state in a local SQLite database, merged with the server copy when online. SendResponse
 * reads the enroll and courseFolderName fields that OpenEnrollmentWeb sets, so content must be
 * opened before the server handles requests.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Helpers;
using NorroTec.Core.Model;
using NorroTec.Core.Page;
using NorroTec.Core.Resource;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorroTec.Core.Business
{
    /// <summary>
    /// The constructor is protected, so instances come from GetInstance. Every flow method is
    /// virtual, so a registered subclass can replace any single step.
    /// </summary>
    public class CourseBusiness
    {
        /// <summary>
        /// Owning page used for alerts, the IsLoading indicator and navigation. Almost every method
        /// dereferences it without checking for null.
        /// </summary>
        protected ContentPageBase page { get; set; }
        /// <summary>
        /// Set by CreateEnrollment to the server reply, and by OpenEnrollmentWeb to a new Enroll
        /// that carries only EnrollID. SendResponse reads its EnrollID on every state route.
        /// </summary>
        public Enroll enroll { get; set; }
        /// <summary>
        /// Reply text from the last approval request. OpenCourse shows it after a successful
        /// request; a null or empty value counts as failure.
        /// </summary>
        public string message { get; set; }
        /// <summary>
        /// Name of the subfolder under Documents/Courses that SendResponse reads files from. It is
        /// copied from the course's PublishedBaseDir before the local server starts.
        /// </summary>
        public string courseFolderName { get; set; }

        /// <summary>
        /// Each public flow returns one of these values. Nested flows pass their callee's value
        /// straight through, so OpenCourse can return an enrollment or approval value rather than
        /// an OpenCourse one.
        /// </summary>
        public enum CourseBusinessAction { CreateEnrollmentSuccess, CreateEnrollmentFail, OpenEnrollmentSuccess, OpenEnrollmentFail, OpenCourseSuccess, OpenCourseFail, CreateApprovalRequestSuccess, CreateApprovalRequestFail, CreateApprovalRequestCancel }

        /// <summary>
        /// Static and shared by all callers. Once a custom type has been registered with it,
        /// GetInstance builds that type instead of CourseBusiness.
        /// </summary>
        protected static InstancesController < CourseBusiness > ictrl = new InstancesController<CourseBusiness>();

        public static CourseBusiness GetInstance(ContentPageBase page)
        {
            // Without a custom registration the base class is built directly. Otherwise the
            // controller is asked for index 0 with the page as argument.
            if (!ictrl.HasCustom())
                return new CourseBusiness(page);
            else
                return ictrl.GetInstance(0, page);
        }

        [IoCConstructor]
        protected CourseBusiness(ContentPageBase page)
        {
            this.page = page;
        }

        /// <summary>
        /// Asks the server to enroll the user in classID and keeps the reply in enroll. A null
        /// reply and a reply flagged IsError both show an alert and return CreateEnrollmentFail;
        /// the server's own error text is used when it is present. Exceptions are also turned into
        /// alerts, so callers get an action value rather than an exception. The course argument is
        /// not read.
        /// </summary>
        public virtual async Task<CourseBusinessAction> CreateEnrollment(Course course, int classID)
        {
            try
            {
                // The finally block clears this flag on every exit, including the early failure
                // returns.
                page.IsLoading = true;

                // The API call runs on a thread-pool task, so the UI thread stays free while the
                // loading indicator shows.
                enroll = await TaskCreateEnrollStudent(classID);

                //Caso o servidor não retorne a Enroll do Aluno
                if(enroll == null)
                {
                    await page.DisplayAlert(AppResource.Enroll, AppResource.CreateEnrollError, AppResource.OK);
                    return CourseBusinessAction.CreateEnrollmentFail;
                }

                //Caso o servidor retorne algum erro
                if (enroll.IsError)
                {
                    await page.DisplayAlert(AppResource.Enroll, string.IsNullOrEmpty(enroll.ErrorMessage) ? AppResource.EnrollError : enroll.ErrorMessage, AppResource.OK);
                    return CourseBusinessAction.CreateEnrollmentFail;
                }

                //Flag para ativar o pull to refresh das páginas de cursos para forçar uma atualização.
                CourseCommom.Refresh = true;

                return CourseBusinessAction.CreateEnrollmentSuccess;
            }
            catch (System.Net.WebException ex)
            {
                await page.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
                return CourseBusinessAction.CreateEnrollmentFail;
            }
            catch (Exception ex)
            {
                await page.DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
                return CourseBusinessAction.CreateEnrollmentFail;
            }
            finally
            {
                page.IsLoading = false;
            }
        }

        /// <summary>
        /// Sends an approval request for the class and stores the server's reply in message, for
        /// the caller to display. An empty reply shows no alert here; it only returns
        /// CreateApprovalRequestFail. The exception paths return CreateEnrollmentFail, which
        /// OpenCourse, testing only for CreateApprovalRequestSuccess, handles as a failed request.
        /// </summary>
        public virtual async Task<CourseBusinessAction> CreateApprovalRequest(int classID)
        {
            try
            {
                page.IsLoading = true;

                message = await TaskCreateApprovalRequest(classID);

                //Caso o servidor retorne algum erro
                if (string.IsNullOrEmpty(message))
                    return CourseBusinessAction.CreateApprovalRequestFail;

                return CourseBusinessAction.CreateApprovalRequestSuccess;
            }
            catch (System.Net.WebException ex)
            {
                await page.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
                return CourseBusinessAction.CreateEnrollmentFail;
            }
            catch (Exception ex)
            {
                await page.DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
                return CourseBusinessAction.CreateEnrollmentFail;
            }
            finally
            {
                page.IsLoading = false;
            }
        }

        /// <summary>
        /// Opens an existing enrollment according to course type. PRE and PRC go to the enrollment
        /// information page, while WEB, ASS and VID go to OpenEnrollmentWeb. Any other type, or an
        /// access period that is no longer valid, returns OpenEnrollmentFail without an alert from
        /// this method.
        /// </summary>
        public virtual async Task<CourseBusinessAction> OpenEnrollment(Course course, int enrollmentID)
        {
            try
            {
                page.IsLoading = true;

                // This check runs before any navigation, so no page is pushed once the user's
                // access period has lapsed.
                if (!await UserBase.GetInstance().IsAccessPeriodValid())
                    return CourseBusinessAction.OpenEnrollmentFail;

                // Each comparison calls Equals on CourseType, so a null course type throws here
                // and ends in the generic error alert.
                if (course.CourseType.Equals(Constants.COURSE_TYPE_PRE) || course.CourseType.Equals(Constants.COURSE_TYPE_PRC))
                {
                    await page.Navigation.PushAsync(EnrollInfoPage.GetInstance(course, enrollmentID));

                    //Flag para ativar o pull to refresh das páginas de cursos para forçar uma atualização.
                    CourseCommom.Refresh = true;

                    return CourseBusinessAction.OpenEnrollmentSuccess;
                }
                else if (course.CourseType.Equals(Constants.COURSE_TYPE_WEB) || course.CourseType.Equals(Constants.COURSE_TYPE_ASS) || course.CourseType.Equals(Constants.COURSE_TYPE_VID))
                {
                    // OpenEnrollmentWeb shows its own alerts and sets the loading flag itself; its
                    // result is returned unchanged.
                    return await OpenEnrollmentWeb(course, enrollmentID);
                }

                return CourseBusinessAction.OpenEnrollmentFail;
            }
            catch (System.Net.WebException ex)
            {
                await page.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
                return CourseBusinessAction.OpenEnrollmentFail;
            }
            catch (Exception ex)
            {
                await page.DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
                return CourseBusinessAction.OpenEnrollmentFail;
            }
            finally
            {
                page.IsLoading = false;
            }
        }

        /// <summary>
        /// Shows an enrollment's web content in a modal WebPage. The enrollment URL is fetched
        /// first, and a null or error reply stops with an alert titled by the course short name.
        /// The method then either serves downloaded content through the embedded server or loads
        /// the remote URL after the page's first load finishes. Success is returned as soon as the
        /// modal is pushed.
        /// </summary>
        public virtual async Task<CourseBusinessAction> OpenEnrollmentWeb(Course course, int enrollmentID)
        {
            try
            {
                page.IsLoading = true;

                // This first request only checks that the server accepts the enrollment. The
                // remote branch fetches the URL again later.
                EnrollUrl enrollUrl = await getTaskEnrollUrl(enrollmentID);

                //Caso o servidor não retorne a URL para a matrícula informada
                if (enrollUrl == null)
                {
                    await page.DisplayAlert((string.IsNullOrEmpty(course?.CourseShortName) ? AppResource.Warning : course.CourseShortName), AppResource.ErrorEnrollApp, AppResource.OK);
                    return CourseBusinessAction.OpenEnrollmentFail;
                }

                //Caso o servidor retorne algum erro
                if (enrollUrl.IsError)
                {
                    await page.DisplayAlert((string.IsNullOrEmpty(course?.CourseShortName) ? AppResource.Warning : course.CourseShortName), enrollUrl.ErrorMessage, AppResource.OK);
                    return CourseBusinessAction.OpenEnrollmentFail;
                }

                // Storage-write permission is needed for both branches. If it is refused,
                // OpenEnrollmentFail is returned and nothing is shown or tracked.
                if (await Permissions<Permissions.StorageWrite>.GetPermissionAsync())
                {
                    // Only the remote branch assigns and uses this value.
                    int? timeZoom;
                    // The course view is tracked before the branch is chosen, so both local and
                    // remote playback are recorded.
                    TrackingApp.SendTracking(Constants.APP_TRACKING_COURSE_VIEW, enrollmentID, "EnrollmentID");
                    
                    // A saved EnrollState means the course content is on the device, so it is
                    // served locally; otherwise the remote URL is used. GetEnrollState returns
                    // null on any database error, which also selects the remote branch.
                    if (GetEnrollState(new EnrollState() { EnrollID = enrollmentID }) != null && page != null)
                    {
                        // SendResponse relies on these two assignments: the folder to serve files
                        // from, and the EnrollID used in every state key.
                        courseFolderName = course.PublishedBaseDir;
                        enroll = new Enroll() { EnrollID = enrollmentID };

                        //Servidor WEB
                        if (ContentPageBase.ws == null)
                            ContentPageBase.ws = new WebServer(SendResponse, "http://127.0.0.1:8080/");
                        else
                        {
                            // An earlier server on the same port is stopped and replaced. The new
                            // one calls this instance's SendResponse and so sees the fields just
                            // set.
                            if (ContentPageBase.ws.IsRunning())
                                ContentPageBase.ws.Stop();
                            ContentPageBase.ws = new WebServer(SendResponse, "http://127.0.0.1:8080/");
                        }

                        ContentPageBase.ws.Run();

                        
                        // The page loads index.html from the local server's root, which
                        // SendResponse maps to a file inside the course folder.
                        WebPage webPage = WebPage.GetInstance($"http://127.0.0.1:8080/index.html", "", course.CourseShortName, true, true, null, true, true);
                        await page.Navigation.PushModalAsync
                        (
                            new NavigationPageCustom(webPage)
                            {
                                BarBackgroundColor = CustomizationApp.GetCustomization().NavigationBarBackgroundColor,
                                BarTextColor = CustomizationApp.GetCustomization().NavigationBarTextColor
                            }
                            ,true
                        );
                    }
                    else
                    {
                        // Both the per-course and the global text-zoom parameters are fetched
                        // before ValString combines them. The result is parsed into a nullable
                        // integer and passed to the WebPage.
                        timeZoom = Utility.ValIntNullable(Utility.ValString(await getTaskTextZoomAndroidByCourseId(course.CourseID), await getTaskTextZoomAndroid()));
                        // The WebPage is created without a URL. The real address is set in the
                        // OnFinish handler below.
                        var webPage = WebPage.GetInstance(null, null, course.CourseShortName, false, false, timeZoom, true, true);

                        // Captured by the handler so that only the first OnFinish event sets a
                        // URL; later events do nothing.
                        bool redirectPage = true;
                        webPage.OnFinish += async (e, v) =>
                        {
                            if (redirectPage == true)
                            {
                                redirectPage = false;

                                // The URL is requested again at this point. A null reply or a null
                                // Url ends the handler without setting anything.
                                enrollUrl = await getTaskEnrollUrl(enrollmentID);
                                if (enrollUrl?.Url == null)
                                    return;
                                // A WEB course whose URL does not contain PowerPointPlayer after
                                // its first character gets mobile-visualization and auth-ticket
                                // parameters, and the same test picks the ticket as SetUrl's
                                // second argument. Every other case passes enrollUrl.Params
                                // instead. For example, a WEB URL ending in ?id=5 becomes
                                // ?id=5&MobileVisualization=true&authticket=.
                                string url = $"{NormalizeUrl(course.CourseType, enrollUrl.Url)}{((course.CourseType.Equals(Constants.COURSE_TYPE_WEB) && enrollUrl.Url.IndexOf("PowerPointPlayer", StringComparison.InvariantCultureIgnoreCase) <= 0) ? "&MobileVisualization=true&authticket=" : "")}";
                                webPage.SetUrl(url, ((course.CourseType.Equals(Constants.COURSE_TYPE_WEB) && enrollUrl.Url.IndexOf("PowerPointPlayer", StringComparison.InvariantCultureIgnoreCase) <= 0) ? new DataAuthentication().GetAuthentication().Ticket : enrollUrl.Params), false);
                            }
                        };

                        await page.Navigation.PushModalAsync
                        (
                            new NavigationPageCustom(webPage)
                            {
                                BarBackgroundColor = CustomizationApp.GetCustomization().NavigationBarBackgroundColor,
                                BarTextColor = CustomizationApp.GetCustomization().NavigationBarTextColor
                            }
                            ,true
                        );
                    }

                    //Flag para ativar o pull to refresh das páginas de cursos para forçar uma atualização.
                    CourseCommom.Refresh = true;

                    // Reached once the modal is pushed. In the remote branch the URL is still
                    // loaded later, by the handler.
                    return CourseBusinessAction.OpenEnrollmentSuccess;
                }

                return CourseBusinessAction.OpenEnrollmentFail;
            }
            catch (System.Net.WebException ex)
            {
                await page.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
                return CourseBusinessAction.OpenEnrollmentFail;
            }
            catch (Exception ex)
            {
                await page.DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
                return CourseBusinessAction.OpenEnrollmentFail;
            }
            finally
            {
                page.IsLoading = false;
            }
        }

        /// <summary>
        /// Only VID courses are changed, and only when splitting on '?' gives exactly two parts;
        /// the query part is then URL-decoded. For example, path?a%3D1 becomes path?a=1. A URL with
        /// no '?' or with several is returned as it is, and so is every other course type.
        /// </summary>
        protected virtual string NormalizeUrl(string courseType, string url)
        {
            if(courseType.Equals(Constants.COURSE_TYPE_VID))
            {
                string[] s = url.Split("?");
                if (s.Length == 2)
                    return s[0] + "?" + System.Net.WebUtility.UrlDecode(s[1]);
            }

            return url;
        }

        /// <summary>
        /// Método Responsável por abrir um curso analisando se o mesmo tem cadastro de turma, caso tenha abre os detalhes dos curso, do contrario abre a lista de turmas
        /// </summary>
        public virtual async Task<CourseBusinessAction> OpenCourse(Course course, EnrollClass enrollClass, bool isTrackOrGamification = false, bool enrollWithoutConfirming = false)
        {
            //Controle da Activity Indicator
            page.IsLoading = true;

            // There is no catch here, unlike the other flows, so exceptions from the access check
            // or the class lookup reach the caller. Only the loading flag is reset.
            try
            {
                if (!await UserBase.GetInstance().IsAccessPeriodValid())
                    return CourseBusinessAction.OpenCourseFail;

                //Caso o curso não possua matrícula
                if (enrollClass == null)
                {
                    //Caso o tipo do curso seja "WEB:Curso Expositor/Estudoassistido e VID: Vídeo".
                    if (course.CourseType.Equals(Constants.COURSE_TYPE_WEB) || course.CourseType.Equals(Constants.COURSE_TYPE_VID))
                    {
                        // Up to 99 classes are requested. With zero or several classes, or for any
                        // course type other than WEB and VID, control falls through to the class
                        // list page.
                        List<Class> itemClasses = await getTaskClassAll(course.CourseID, isTrackOrGamification);

                        //Caso tenha apenas uma turma disponível
                        if (itemClasses.Count == 1)
                        {
                            Class itemClass = itemClasses[0];
                            // A class with a not-enroll message blocks enrollment, except for a
                            // track or gamification course whose status is NotInAudience, which
                            // goes on to the checks below.
                            if ((itemClass.IsNotEnrollMessage && !isTrackOrGamification) || (itemClass.IsNotEnrollMessage && isTrackOrGamification && itemClass.CourseAvaliabilityStatus != TypeCourseAvaliabilityStatus.NotInAudience))
                            {
                                // The server text is stripped of tags and trimmed, then a period,
                                // two newlines and the more-detail text are added. Literal
                                // backslash-n sequences become newlines, doubled periods collapse
                                // to one, and leftover backslashes are removed. A message that
                                // already ends in a period, such as "Closed.", gets a second one,
                                // which the ".." replacement turns back into "Closed.".
                                await page.DisplayAlert(AppResource.Enroll,
                                    string.IsNullOrEmpty(itemClass.NotEnrollMessage) ? AppResource.MoreDetail : $"{Utility.StripTagsRegexCompiled(itemClass.NotEnrollMessage.Trim())}.{Environment.NewLine}{Environment.NewLine}{AppResource.MoreDetail}".Replace(@"\n\n", "." + Environment.NewLine + Environment.NewLine).Replace(@"\n", Environment.NewLine).Replace("..", ".").Replace(@"\ :", ": ").Replace(@"\", ""),
                                    AppResource.OK);

                                // The enrollment failure value is returned here, not an OpenCourse
                                // value.
                                return CourseBusinessAction.CreateEnrollmentFail;
                            }

                            //Caso seja um curso que precisa de matrícula previa
                            if (itemClass.CourseAvaliabilityStatus == TypeCourseAvaliabilityStatus.AvaliableForApproval)
                            {
                                // The user must confirm first. Declining returns
                                // CreateApprovalRequestCancel without contacting the server.
                                if (await page.DisplayAlert(AppResource.Approval, string.Format(AppResource.ClassApprovalConfirmWithClassName, itemClass.Description, Environment.NewLine), AppResource.Yes, AppResource.No))
                                {
                                    // CreateApprovalRequest clears IsLoading in its own finally,
                                    // so the indicator is already off for the alerts that follow.
                                    if (await CreateApprovalRequest(itemClass.ClassID) == CourseBusinessAction.CreateApprovalRequestSuccess)
                                    {
                                        // The text shown here is the server reply that
                                        // CreateApprovalRequest stored in message.
                                        await page.DisplayAlert(AppResource.Approval, message, AppResource.OK);
                                        CourseCommom.Refresh = true;
                                        return CourseBusinessAction.CreateApprovalRequestSuccess;
                                    }
                                    await page.DisplayAlert(AppResource.Approval, AppResource.ApprovalRequestFail, AppResource.OK);
                                    return CourseBusinessAction.CreateApprovalRequestFail;
                                }
                                return CourseBusinessAction.CreateApprovalRequestCancel;
                            }
                            //Solicitação de Confirmação para  matrícula
                            else if (!enrollWithoutConfirming)
                            {
                                // Declining the confirmation still returns OpenCourseSuccess; the
                                // user stays on the current page without an enrollment.
                                if (await page.DisplayAlert(AppResource.Confirm, string.Format(AppResource.ClassConfirm, itemClass.Description), AppResource.Yes, AppResource.No))
                                    return await CreateEnrollment(course, itemClass.ClassID);
                                return CourseBusinessAction.OpenCourseSuccess;
                            }
                            else
                                return await CreateEnrollment(course, itemClass.ClassID);
                        }
                    }

                    // OpenListClass is async void and is not awaited, so success is returned
                    // before the push completes, and errors from it do not reach this try block.
                    OpenListClass(course, true, isTrackOrGamification);
                    return CourseBusinessAction.OpenCourseSuccess; //Sucesso pois foi redirecionado para uma tela, não houve falha
                }

                //Caso o curso seja povoado pelo Alerta de novo curso - Confirmação de Enrolamento/Desenrolamento/Inscrição no curso.
                //Códigos de status: "DO:Matriculado", "NS:Não matriculado e desligado", "UN:Desmarcado voluntariamente".
                if (enrollClass.EnrollmentStatusCode.Equals(Constants.COURSE_COURSE_STATUS_CODE_DO)
                    || enrollClass.EnrollmentStatusCode.Equals(Constants.COURSE_COURSE_STATUS_CODE_NS)
                    || enrollClass.EnrollmentStatusCode.Equals(Constants.COURSE_COURSE_STATUS_CODE_UN))
                {
                    // These three statuses open the content directly; any other status opens the
                    // course details.
                    return await OpenEnrollment(course, enrollClass.EnrollmentID);
                }

                OpenDetail(course, enrollClass, true);
                return CourseBusinessAction.OpenCourseSuccess; //Sucesso pois foi redirecionado para uma tela, não houve falha
            }
            finally
            {
                page.IsLoading = false;
            }
        }

        /// <summary>
        /// Does nothing unless the DetailCourse functionality is enabled. After the access-period
        /// check it pushes the detail page. Because it is async void, callers go on before the push
        /// has happened.
        /// </summary>
        public virtual async void OpenDetail(Course course, EnrollClass enrollClass, bool showListClass = true, bool isTrackOrGamification = false)
        {
            if (Functionality.ValidateFunctionality(TypeFunctionality.DetailCourse))
            {
                page.IsLoading = true;
                try
                {
                    if (!await UserBase.GetInstance().IsAccessPeriodValid())
                        return;
                    DetailCoursePage detailPage = DetailCoursePage.GetInstance(course, enrollClass, showListClass, isTrackOrGamification);
                    await page.Navigation.PushAsync(detailPage);
                }
                finally
                {
                    page.IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Fetches the enrollment list for the course and enrollment id, up to 999 entries, and
        /// opens the details of the first entry's LastEnroll. A null or empty list does nothing,
        /// and network and other errors become alerts.
        /// </summary>
        public virtual async void OpenDetail(Course course, int enrollmentId, bool showListClass = true, bool isTrackOrGamification = false) //Busca os dados do curso e abre os detalhes
        {
            try
            {
                page.IsLoading = true;

                List<Course> courses = await getTaskCourse(course.CourseID, enrollmentId, isTrackOrGamification);

                // The other overload runs unawaited and manages its own loading flag and access
                // check.
                if (courses != null && courses.Count > 0)
                    OpenDetail(course, courses[0].LastEnroll, showListClass, isTrackOrGamification);
            }
            catch (System.Net.WebException ex)
            {
                await page.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception ex)
            {
                await page.DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                page.IsLoading = false;
            }
        }

        /// <summary>
        /// Método Responsável por abrir a lista de turmas de um curso e adiciona-la na navegação da página atual
        /// </summary>
        /// <param name="item">Curso a ser usado para obter os valores que serão usados na obtenção da lista de turmas</param>
        public virtual async void OpenListClass(Course item, bool closeAfterEnrollment, bool isTrackOrGamification)
        {
            // closeAfterEnrollment and the track or gamification flag are handed to the class list
            // page, which decides what happens after an enrollment there.
            ListCoursesClassPage coursePage = ListCoursesClassPage.GetInstance(item, item.CourseShortName, closeAfterEnrollment, isTrackOrGamification);
            await page.Navigation.PushAsync(coursePage);
        }

        /// <summary>
        /// Does nothing unless the enrollment has a certificate. Otherwise it shows the
        /// certificate's content URL, built from the server base address, in a pushed WebPage. A
        /// share toolbar item on that page downloads the PDF and opens the platform share sheet.
        /// </summary>
        public virtual async void OpenCertificate(Course course, EnrollClass enrollClass)
        {
            if (enrollClass.HasCertificate)
            {
                // The two ids are joined in the same order as the label. For example, course 12
                // and enrollment 34 are tracked as "12,34" under "CourseID,EnrollmentID".
                page.TrackAppPage(Constants.APP_TRACKING_COURSE_CERTIFICATE_VIEWER, string.Join(",", course.CourseID, enrollClass.EnrollmentID), "CourseID,EnrollmentID");

                //Serve a URL para exibição
                string showCertificateUrl = $"{Utility.GetServerInstance(new DataServer().GetServer(), true)}/{enrollClass.CertificateContentURL}";

                WebPage webPage = WebPage.GetInstance(showCertificateUrl, null, course.CourseShortName, true, true, null, false, true); //Flag para controle de exibição de comandos.

                //Botões para compartilhar e visualizar o Certificado via Cloud, se possível.
                IList<ToolbarItem> toolbarItems = webPage.ToolbarItems;

                // The icon variant follows the navigation bar setting, so the icon contrasts with
                // the bar colour.
                toolbarItems.Add(new ToolbarItem()
                {
                    IconImageSource = (CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_action_share_light.png" : "ic_action_share_dark.png"),
                    Order = ToolbarItemOrder.Secondary,
                    Command = new Command(async () =>
                    {
                        // The download only starts once storage-write permission is granted; a
                        // refusal does nothing.
                        if (await Permissions<Permissions.StorageWrite>.GetPermissionAsync())
                        {
                            webPage.IsLoading = true;
                            try
                            {
                                HttpClient client = new HttpClient();
                                // The stored authentication ticket goes in the Authorization
                                // header, under the scheme name held by the constant.
                                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Constants.APP_TRACKING_HEADER_VALBERIO_TOKEN, new DataAuthentication().GetAuthentication().Ticket);
                                // The TimeSpan arguments are hours, minutes and seconds, so this
                                // sets a 30-minute timeout.
                                client.Timeout = new TimeSpan(0, 30, 0);

                                // The file is saved in the cache directory and named from the
                                // localized certificate word and the course short name, for
                                // example "<Certificate> - Math 101.pdf". An existing copy is
                                // deleted first, so each share sends a fresh download.
                                string file = Path.Combine(FileSystem.CacheDirectory, $"{Resource.AppResource.Certificate} - {course.CourseShortName}.pdf");

                                if (File.Exists(file))
                                    File.Delete(file);

                                using (HttpResponseMessage response = await client.GetAsync($"{Utility.GetServerInstance(new DataServer().GetServer(), true)}/{enrollClass.CertificateDownloadURL}"))
                                {
                                    // A non-success status throws HttpRequestException. That is
                                    // not a WebException, so it ends in the generic error handler.
                                    response.EnsureSuccessStatusCode();
                                    var bytes = await response.Content.ReadAsByteArrayAsync();
                                    await File.WriteAllBytesAsync(file, bytes);
                                }

                                // The download is tracked only after the share request returns
                                // without throwing.
                                await Share.RequestAsync(new ShareFileRequest() { Title = course.CourseShortName, File = new ShareFile(file) });

                                page.TrackAppPage(Constants.APP_TRACKING_COURSE_CERTIFICATE_DOWNLOAD, string.Join(",", course.CourseID, enrollClass.EnrollmentID), "CourseID,EnrollmentID");
                            }
                            catch (ExceptionBase ex)
                            {
                                await page.DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
                            }
                            catch (System.Net.WebException ex)
                            {
                                await page.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex);
                                await page.DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
                            }
                            finally
                            {
                                // This is the certificate page's own loading flag, not the owning
                                // page's.
                                webPage.IsLoading = false;
                            }
                        }
                    })
                });

                await page.Navigation.PushAsync(webPage);
            }
        }

        #region Controller (Threads)

        /// <summary>
        /// Each helper in this region runs a synchronous API call on a thread-pool task. It builds
        /// a new client from the stored server and reads the current authentication ticket at call
        /// time.
        /// </summary>
        protected virtual async Task<Enroll> TaskCreateEnrollStudent(int classId)
        {
            return await Task.Factory.StartNew(() =>
            { 
                ApiCourse apiCourse = new ApiCourse(new DataServer().GetServer());
                return apiCourse.CreateEnrollStudent(new DataAuthentication().GetAuthentication().Ticket, classId);
            });
        }

        protected virtual async Task<string> TaskCreateApprovalRequest(int classId)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiCourse apiCourse = new ApiCourse(new DataServer().GetServer());
                return apiCourse.CreateApprovalRequest(new DataAuthentication().GetAuthentication().Ticket, classId);
            });
        }

        protected virtual async Task<EnrollUrl> getTaskEnrollUrl(int enrollmentID)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiCourse apiCourse = new ApiCourse(new DataServer().GetServer());
                return apiCourse.GetEnrollUrl(new DataAuthentication().GetAuthentication().Ticket, enrollmentID);
            });
        }

        /// <summary>
        /// Same as getTaskClassAll except that it passes 1 instead of 99 as the fourth argument.
        /// </summary>
        protected virtual async Task<List<Class>> getTaskClass(int courseId, bool isTrackOrGamification)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiCourse apiCourse = new ApiCourse(new DataServer().GetServer());
                return apiCourse.GetListClasses(new DataAuthentication().GetAuthentication().Ticket, courseId, 0, 1, null, isTrackOrGamification);
            });
        }

        /// <summary>
        /// Obtém as turmas existentes
        /// </summary>
        protected virtual async Task<List<Class>> getTaskClassAll(int courseId, bool isTrackOrGamification)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiCourse apiCourse = new ApiCourse(new DataServer().GetServer());
                return apiCourse.GetListClasses(new DataAuthentication().GetAuthentication().Ticket, courseId, 0, 99, null, isTrackOrGamification);
            });
        }

        /// <summary>
        /// Passes courseId and the optional enrollmentId with 999 as the size argument. OpenDetail
        /// uses only the first result.
        /// </summary>
        protected virtual async Task<List<Course>> getTaskCourse(int courseId, int? enrollmentId, bool isTrackOrGamification)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiCourse apiCourse = new ApiCourse(new DataServer().GetServer());
                return apiCourse.GetListAllEnrollments(new DataAuthentication().GetAuthentication().Ticket, courseId, enrollmentId, null, null, 0, 999, null, isTrackOrGamification);
            });
        }

        /// <summary>
        /// Reads the stored server record on a background task.
        /// </summary>
        protected virtual async Task<Model.Server> getServerAsync()
        {
            return await Task.Factory.StartNew(() =>
            {
                DataServer dataServer = new DataServer();
                return dataServer.GetServer();
            });
        }

        /// <summary>
        /// Gets the server copy of a state value for an enrollment and SCO identifier. GetState
        /// compares it with the local copy.
        /// </summary>
        protected virtual async Task<State> getTaskGetScormState(int enrollmentId, string scoIdentifier)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiCourse apiCourse = new ApiCourse(new DataServer().GetServer());
                return apiCourse.GetScormState(new DataAuthentication().GetAuthentication().Ticket, enrollmentId, scoIdentifier);
            });
        }

        /// <summary>
        /// Global text-zoom parameter. OpenEnrollmentWeb fetches it together with the per-course
        /// value.
        /// </summary>
        protected virtual async Task<string> getTaskTextZoomAndroid()
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiSysInfo apiSysInfo = new ApiSysInfo(new DataServer().GetServer());
                return apiSysInfo.GetParam(new DataAuthentication().GetAuthentication().Ticket, Constants.PARAMINFO_CUSTOM_MOBILE_ANDROID_TEXTZOOM);
            });
        }

        /// <summary>
        /// The per-course key is the course constant followed by a dot and the id; course 7 reads
        /// "&lt;course key&gt;.7".
        /// </summary>
        protected virtual async Task<string> getTaskTextZoomAndroidByCourseId(int courseId)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiSysInfo apiSysInfo = new ApiSysInfo(new DataServer().GetServer());
                return apiSysInfo.GetParam(new DataAuthentication().GetAuthentication().Ticket, $"{Constants.PARAMINFO_CUSTOM_MOBILE_ANDROID_TEXTZOOM_COURSE}.{courseId}");
            });
        }

        #endregion
        #region  HTTP WebServer 

        /// <summary>
        /// Request handler for the local web server. The first path segment selects the route.
        /// persist, retrieve and LMSGetBaseXML work on a state key; remove returns OK; anything
        /// else is treated as a file under the course folder. Missing data and errors on the file
        /// path give an empty body.
        /// </summary>
        public async Task<byte[]> SendResponse(System.Net.HttpListenerRequest request)
        {

            var rawSplit = request.RawUrl.Split('/');
            // RawUrl normally starts with '/', so index 1 is the first segment. For example,
            // /index.html splits into "", "index.html", and falls to the file branch.
            var route = rawSplit.Length >= 2 ? rawSplit[1] : request.RawUrl;

            switch (route)
            {
                case "persist":
                    {
                        // The whole request body is stored as the state value.
                        String strReq = new StreamReader(request.InputStream).ReadToEnd();
                        State states = new State();
                        // The key is the second-to-last segment, the EnrollID and the last segment
                        // joined by '|'; /persist/abc/cmi with EnrollID 42 gives "abc|42|cmi".
                        // GetState splits the key on '|' and reads parts 1 and 2 as enrollment id
                        // and SCO identifier, so this order must be kept.
                        states.Key = rawSplit[rawSplit.Length - 2] + "|" + enroll.EnrollID.ToString() + "|" + rawSplit[rawSplit.Length - 1];
                        states.Value = strReq;
                        // SaveState replaces any earlier row for this object and stamps it with
                        // the current time.
                        SaveState(states);
                        return new byte[0];
                    }

                case "retrieve":
                    {
                        State states = new State();
                        states.Key = rawSplit[rawSplit.Length - 2] + "|" + enroll.EnrollID.ToString() + "|" + rawSplit[rawSplit.Length - 1];
                        states.Value = "";

                        // GetState returns the newer of the server and local values. A null or
                        // empty result becomes an empty body.
                        string strResp = await GetState(states);
                        if (!string.IsNullOrEmpty(strResp))
                            return System.Text.Encoding.UTF8.GetBytes(strResp);
                        return new byte[0];
                    }

                case "remove":
                    return System.Text.Encoding.UTF8.GetBytes("OK");

                case "LMSGetBaseXML":
                    {
                        State states = new State();
                        states.Key = rawSplit[rawSplit.Length - 2] + "|" + enroll.EnrollID.ToString() + "|" + rawSplit[rawSplit.Length - 1];
                        states.Value = "";
                        string strResp = await GetState(states);
                        if (!string.IsNullOrEmpty(strResp))
                            return System.Text.Encoding.UTF8.GetBytes(strResp);

                        // If no state has been stored yet, the local EnrollState record,
                        // serialized as JSON by GetBaseXML, is returned instead.
                        return System.Text.Encoding.UTF8.GetBytes(GetBaseXML(enroll.EnrollID));
                    }

                default:
                    break;
            }
            try
            {
                if (IsAsset(request.RawUrl))
                    return null;
                // The request path is appended to Documents/Courses/courseFolderName, so
                // /index.html maps to index.html inside that folder.
                string courseFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Courses/" + courseFolderName;
                string filePath = courseFolder + request.RawUrl;
                // A path that resolves outside the course folder, such as /../other/x, gets an
                // empty reply even if the file exists.
                if (IsInsideFolder(courseFolder, filePath) && File.Exists(filePath))
                    return File.ReadAllBytes(filePath);
                else
                    return new byte[0];
            }
            catch (Exception ex)
            {
                // Any exception while resolving or reading the file gives an empty body.
                return new byte[0];
            }

        }

        bool IsAsset(string file)
        {
            return false;
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // Both paths are made absolute, and the root ends in exactly one separator, so a
            // sibling such as Courses/abc2 does not match Courses/abc. The comparison is ordinal
            // and therefore case-sensitive.
            string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
        }
        

        /// <summary>
        /// This stores the per-enrollment record that GetEnrollState and GetBaseXML read back.
        /// Every call opens a new connection and creates the table if it is absent. A database
        /// error is tried again a second later, up to retries times, and then thrown to the caller.
        /// </summary>
        public void SaveEnrollState(EnrollState response, int retries = 3)
        {
            try
            {
                var database = new SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ValberioDB.db3"));
                database.CreateTable<EnrollState>();

                // Rows are scanned one by one for a matching EnrollID. Update then matches on the
                // primary key of response, not on the row found in the loop.
                if (database.Table<EnrollState>().Count() == 0)
                {
                    database.Insert(response);
                }
                else
                {
                    foreach (var item in database.Table<EnrollState>())
                    {
                        if (item.EnrollID == response.EnrollID)
                        {
                            database.Update(response);
                            return;
                        }
                    }
                    // This insert runs after the loop only when no matching row was updated.
                    database.Insert(response);
                }
            }
            catch (Exception ex)
            {
                if (retries == 0)
                    throw;
                // The delay blocks the calling thread for one second. With the default of 3
                // retries there are up to four attempts before the exception reaches the caller.
                Task.Delay(1000).Wait();
                SaveEnrollState(response, retries - 1);
            }
        }

        /// <summary>
        /// Returns the first EnrollState row for the enrollment serialised as JSON, or null when
        /// there is none. A database error is retried and thrown as in SaveEnrollState.
        /// </summary>
        public string GetBaseXML(int EnrollID, int retries = 3)
        {
            try
            {
                var database = new SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ValberioDB.db3"));
                database.CreateTable<EnrollState>();
                if (database.Table<EnrollState>().Count() == 0)
                {
                    return null;
                }
                else
                {
                    foreach (var item in database.Table<EnrollState>())
                    {
                        if (item.EnrollID == EnrollID)
                        {
                            // The first match wins, and Newtonsoft.Json uses EnrollState's
                            // property names.
                            return Newtonsoft.Json.JsonConvert.SerializeObject(item);
                        }
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                if (retries == 0)
                    throw;
                Task.Delay(1000).Wait();
                // The retried call's result is returned, so a later successful attempt still
                // yields the value.
                return GetBaseXML(EnrollID, retries - 1);
            }
        }

        /// <summary>
        /// Replaces a state row: the row matching this object is deleted first, then it is
        /// reinserted with a fresh timestamp and marked as not synced. A database error is retried
        /// and thrown as in SaveEnrollState.
        /// </summary>
        public void SaveState(State response, int retries = 3)
        {
            try
            {
                var database = new SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ValberioDB.db3"));
                database.CreateTable<State>();
                // Delete matches on the primary key of the passed object. If no row matches,
                // nothing is removed and the insert below adds a new row.
                database.Delete(response);

                // Local time is stored here and later compared with the server copy's
                // InformationDate in GetState.
                response.InformationDate = DateTime.Now;
                response.Synced = false;
                database.Insert(response);
            }
            catch (Exception ex)
            {
                if (retries == 0)
                    throw;
                Task.Delay(1000).Wait();
                SaveState(response, retries - 1);
            }
        }

        /// <summary>
        /// Reads a state value, preferring whichever copy is newer when both a server copy and a
        /// local copy exist. The server is only queried when there is internet access, so offline
        /// use falls back to the local row. An error is retried and thrown as in SaveEnrollState.
        /// </summary>
        public async Task<string> GetState(State response, int retries = 3)
        {
            try
            {
                State stateData = null;
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    stateData = await getTaskGetScormState(Convert.ToInt32((response.Key.Split('|')[1])), response.Key.Split('|')[2]);

                var database = new SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ValberioDB.db3"));
                database.CreateTable<State>();
                if (database.Table<State>().Count() == 0)
                    return stateData?.Value;

                foreach (State item in database.Table<State>())
                {
                    // Keys are compared case-insensitively, and the first matching local row
                    // decides the result. If the server InformationDate is later, the server value
                    // is returned; if the dates are equal, the local value is returned.
                    if (item.Key.ToUpper() == response.Key.ToUpper())
                    {
                        if (stateData != null)
                            return (stateData.InformationDate > item.InformationDate) ? stateData.Value : item.Value;
                        else
                            return item.Value;
                    }
                }

                return stateData?.Value;
            }
            catch (Exception ex)
            {
                if (retries == 0)
                    throw;
                Task.Delay(1000).Wait();
                // Each retry repeats the whole lookup, including the server request when online.
                return await GetState(response, retries - 1);
            }
        }

        /// <summary>
        /// Returns the saved EnrollState with the same EnrollID, or null; only EnrollID is read
        /// from the argument. OpenEnrollmentWeb uses a non-null result to choose local playback.
        /// Unlike the other database helpers, this one disposes its connection and does not retry.
        /// </summary>
        public EnrollState GetEnrollState(EnrollState response)
        {
            try
            {
                using (var database = new SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ValberioDB.db3")))
                {
                database.CreateTable<EnrollState>();
                if (database.Table<EnrollState>().Count() == 0)
                {
                    return null;
                }
                else
                {
                    foreach (var item in database.Table<EnrollState>())
                    {
                        if (item.EnrollID == response.EnrollID)
                        {
                            return item;
                        }
                    }
                }

                return null;
                }
            }
            catch (Exception)
            {
                // On any exception the lookup returns null, the same as when nothing is saved
                // locally.
                return null;
            }
        }

        #endregion
    
    }

}
