/*
 * Opens document library items for a page. It checks the user's access period, records a read hit,
 * asks for storage-write permission and tracks the view, then takes one of two paths. Zip items
 * are downloaded in the background to MyDocuments, and all other items are pushed as a WebPage
 * that loads the item URL. Instances come from the static GetInstance overloads, which build
 * directly unless the shared InstancesController has a custom registration. The page given at
 * construction is shared state used by Open and TaskSaveHit, and it stays null when the
 * parameterless overload is used.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Helpers;
using NorroTec.Core.Model;
using NorroTec.Core.Page;
using NorroTec.Core.Resource;
using System;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorroTec.Core.Business
{
    public class LibraryBusiness
    {
        /// <summary>
        /// Static, so every GetInstance call in the process consults the same controller to decide
        /// between direct construction and a custom registration.
        /// </summary>
        protected static InstancesController<LibraryBusiness> ictrl = new InstancesController<LibraryBusiness>();

        protected ContentPageBase page { get; set; }
        public static LibraryBusiness GetInstance()
        {
            if (!ictrl.HasCustom())
                return new LibraryBusiness();

            // Index 0 selects the constructor tagged IoCConstructor(0), so no argument is passed.
            return ictrl.GetInstance(0, null);
        }

        [IoCConstructor(0)]
        protected LibraryBusiness()
        {
        }

        public static LibraryBusiness GetInstance(ContentPageBase page)
        {
            if (!ictrl.HasCustom())
                return new LibraryBusiness(page);

            // Index 1 matches IoCConstructor(1), and the page is forwarded as its single argument.
            return ictrl.GetInstance(1, page);
        }

        [IoCConstructor(1)]
        protected LibraryBusiness(ContentPageBase page)
        {
            this.page = page;
        }

        /// <summary>
        /// Returns a fresh ListLibraryPage with OpenLibraryId set to libraryId. It is virtual, so
        /// subclasses can return a different page.
        /// </summary>
        public virtual Xamarin.Forms.Page GetPageByCategory(int categoryId, int libraryId)
        {
            var pg = ListLibraryPage.GetInstance();
            pg.OpenLibraryId = libraryId;
            return pg;
        }

        public virtual Xamarin.Forms.Page GetPageByTag(string tag, int libraryId)
        {
            var pg = ListLibraryPage.GetInstance();
            pg.OpenLibraryId = libraryId;
            return pg;
        }
        /// <summary>
        /// Because this is async void, callers cannot await it. Every failure ends in an alert from
        /// the catch blocks below, and the finally block resets IsLoading.
        /// </summary>
        public virtual async void Open(DocumentLibrary item)
        {
            // Set to true only while a zip download runs. There the completion handler clears
            // IsLoading, so the finally block must leave it on while the download is still running.
            bool keeploading = false;
            try
            {
                page.IsLoading = true;

                // Returning here still passes through finally, and because keeploading is false
                // the loading indicator is cleared.
                if (!await UserBase.GetInstance().IsAccessPeriodValid())
                {
                    return;
                }

                if (Functionality.ValidateFunctionality(TypeFunctionality.LibraryItemRead))
                {
                    // Broadcast and media items record 0 percent and every other type records 100.
                    // For example, a zip item records 100 before its download starts.
                    await TaskSaveHit(item.Type == TypeDocument.broadcast, item.DocumentID, item.Type == TypeDocument.broadcast || item.Type == TypeDocument.media ? 0 : 100);
                }

                // If permission is denied the method ends silently, and only the loading flag is
                // reset.
                if (!await Permissions<Permissions.StorageWrite>.GetPermissionAsync())
                    return;

                page.TrackAppPage("DocumentLibraryView", item.DocumentID, "DocumentID");

                // Zip files are not shown in the viewer. They are fetched through the mobile login
                // page, with the target document URL passed URL-encoded in the u parameter, and
                // written to MyDocuments under "Title.zip".
                if (item.DocExt == "zip")
                {
                    try
                    {
                        keeploading = true;

                        CookieAwareWebClient client = new CookieAwareWebClient();
                        // Runs after the asynchronous download finishes. Reading e.Result throws
                        // when the download failed or was cancelled, which leads to the catch
                        // alert, and finally always clears IsLoading.
                        client.DownloadDataCompleted += (s, e) =>
                        {
                            try
                            {
                                var resources = e.Result;
                                var folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                                // For example, an item titled Report with DocExt zip is written as
                                // Report.zip, replacing any existing file with that name.
                                var filename = string.Format("{0}.{1}", item.Title, item.DocExt);
                                File.WriteAllBytes(Path.Combine(folder, filename), resources);
                                page.DisplayAlert("Documento baixado.", AppResource.Success, AppResource.OK);
                            }
                            catch
                            {
                                page.DisplayAlert("Arquivo ZIP", "Não foi possível baixar ou abrir o arquivo. Por favor, tente acessar pelo Desktop.", AppResource.OK);
                            }
                            finally
                            {
                                page.IsLoading = false;
                            }
                        };

                        DataServer dataServer = new DataServer();
                        var server = Utility.GetServerInstance(dataServer.GetServer());
                        // With server S and item Url U, u carries "S/U&MobileVisualization=true"
                        // encoded. Encoding keeps that ampersand inside u instead of letting it
                        // become a separate parameter of the login page.
                        Uri queryUri = new Uri(string.Format("{0}/Web/Portal/Main/LoginMobile.aspx?u={1}", server, System.Web.HttpUtility.UrlEncode(string.Format("{0}/{1}", server, item.Url + "&MobileVisualization=true"))));
                        client.Encoding = Encoding.UTF8;
                        string authorization = new AuthenticationHeaderValue("PerformaToken", new DataAuthentication().GetAuthentication().Ticket).ToString();
                        client.Headers["Authorization"] = authorization;
                        // Returns before the data arrives, so control reaches the return below
                        // with keeploading still true and the completion handler later turns
                        // loading off.
                        client.DownloadDataAsync(queryUri);
                    }
                    catch
                    {
                        // The download never started, so the finally block clears IsLoading.
                        keeploading = false;
                        await page.DisplayAlert("Arquivo ZIP", "Não foi possível baixar ou abrir o arquivo. Por favor, tente acessar pelo Desktop.", AppResource.OK);
                    }

                    return;
                }

                // The WebPage starts with no URL. The real item address is set from OnFinish after
                // the first load completes.
                WebPage GetPage()
                {
                    var p = WebPage.GetInstance(
                        urlPage: null,
                        urlParams: null,
                        title: item.Title,
                        fitPage: false);

                    return p;
                };

                var webPage = GetPage();

                webPage.SetLoadingOn();

                // Captured by the handler, so only the first OnFinish redirects to the item URL.
                // The second OnFinish, fired when that page has loaded, turns the loading
                // indicator off.
                bool redirectPage = true;
                webPage.OnFinish += (e, v) =>
                {
                    if (redirectPage)
                    {
                        redirectPage = false;
                        webPage.SetUrl(item.Url + "&MobileVisualization=true", null, false);
                        return;
                    }

                    webPage.SetLoadingOff();
                };

                await page.Navigation.PushAsync(webPage);
            }
            catch (ExceptionBase errorPerforma)
            {
                await page.DisplayAlert(AppResource.Connection, errorPerforma.Message, AppResource.OK);
            }
            catch (WebException)
            {
                await page.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception)
            {
                await page.DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                if (!keeploading)
                {
                    page.IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Runs SaveHit on a background task. Because the task is awaited, an exception thrown by
        /// SaveHit surfaces in Open's catch blocks.
        /// </summary>
        protected async Task TaskSaveHit(bool isBroadcast, int documentId, double percentage)
        {
            await Task.Factory.StartNew(() =>
            {
                ApiDocumentsLibrary apiDocumentsLibrary = new ApiDocumentsLibrary(page.getServer());
                apiDocumentsLibrary.SaveHit(new DataAuthentication().GetAuthentication().Ticket, isBroadcast, documentId, percentage);
            });
        }
    }
}
