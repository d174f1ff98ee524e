/*
 * Opens a track's certificate in a web page, but only when the track allows certificates. The
 * viewer gets a share toolbar button that, once storage permission is granted, downloads the
 * certificate PDF with the login ticket, saves it in the cache folder and hands it to the system
 * share sheet. Both the view and the download are logged through TrackAppPage on the calling page,
 * which also shows any error alert. TrackCommom holds a static Refresh flag.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Helpers;
using NorroTec.Core.Model;
using NorroTec.Core.Page;
using NorroTec.Core.Resource;
using Xamarin.Essentials;
using Xamarin.Forms;
using Resource = NorroTec.Core.Resource;

namespace NorroTec.Core.Business
{
    public static class TrackCommom
    {
        public static bool Refresh { get; set; }
    }
    public class TrackBusiness
    {
        /// <summary>
        /// GetInstance uses a registered custom type when there is one, passing the page to
        /// constructor number 0.
        /// </summary>
        protected static InstancesController<TrackBusiness> ictrl = new InstancesController<TrackBusiness>();
        protected ContentPageBase page { get; set; }

        public static TrackBusiness GetInstance(ContentPageBase page)
        {
            if (!ictrl.HasCustom())
                return new TrackBusiness(page);

            return ictrl.GetInstance(0, page);
        }

        [IoCConstructor(0)]
        protected TrackBusiness(ContentPageBase page)
        {
            this.page = page;
        }
        public async void OpenCertificate(Track track)
        {
            if (track.AllowCertificate)
            {

                // Both URLs below join a relative path from the track to this server address with
                // a slash.
                var server = Utility.GetServerInstance(new DataServer().GetServer(), true);

                var urlCertificateView = $"{server}/{track.UrlCertificateView}";

                var webPage = WebPage.GetInstance(urlCertificateView, null, track.TrackName, true, true);
                // The values are the track id and the enroll date to the millisecond, joined by a
                // comma in the same order as the two names in the last argument.
                page.TrackAppPage("TrackCertificateViewer", string.Join(",", track.TrackId, track.EnrollDate.ToString("yyyy-MM-dd HH:mm:ss.fff")), "TrackId,EnrollDate");

                // The light or dark share icon follows the customized navigation bar color.
                webPage.ToolbarItems.Add(
                    new ToolbarItem
                    {
                        IconImageSource = CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_action_share_light.png" : "ic_action_share_dark.png",
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(async () =>
                    {
                        if (!await Permissions<Permissions.StorageWrite>.GetPermissionAsync())
                            return;

                        // Loading shows on the viewer page, but alerts go to the calling page.
                        webPage.IsLoading = true;
                        try
                        {
                            var token = new DataAuthentication().GetAuthentication().Ticket;

                            var httpClient = new HttpClient();
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("PerformaToken", token);
                            // TimeSpan(0, 30, 0) is thirty minutes, well above HttpClient's
                            // default of 100 seconds.
                            httpClient.Timeout = new TimeSpan(0, 30, 0);

                            var filename = Resource.AppResource.Certificate + " - " + track.TrackName + ".pdf";

                            var urlPdf = $"{server}/{track.UrlCertificateDownload}";

                            var file = Path.Combine(FileSystem.CacheDirectory, filename);

                            // Deleting an old copy first means a failed download leaves no stale
                            // certificate to share.
                            if (File.Exists(file))
                            {
                                File.Delete(file);
                            }

                            using (var response = await httpClient.GetAsync(urlPdf))
                            {
                                // A non-success status throws HttpRequestException, which is not a
                                // WebException and so reaches the generic catch.
                                response.EnsureSuccessStatusCode();
                                var buffer = await response.Content.ReadAsByteArrayAsync();
                                await File.WriteAllBytesAsync(file, buffer);
                            }

                            await Share.RequestAsync(new ShareFileRequest
                            {
                                Title = track.TrackName,
                                File = new ShareFile(file)
                            });

                            // Logged only after the share request finishes without throwing.
                            page.TrackAppPage("TrackCertificateDownload", string.Join(",", track.TrackId, track.EnrollDate.ToString("yyyy-MM-dd HH:mm:ss.fff")), "TrackId,EnrollDate");
                        }
                        catch (ExceptionBase errorPerforma)
                        {

                            await page.DisplayAlert(Resource.AppResource.Connection, errorPerforma.Message, Resource.AppResource.OK);
                        }
                        catch (WebException)
                        {
                            await page.DisplayAlert(Resource.AppResource.Connection, Resource.AppResource.ConnectionError, Resource.AppResource.OK);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                            await page.DisplayAlert(Resource.AppResource.Error, Resource.AppResource.ErrorGenericMessage, Resource.AppResource.OK);
                        }
                        finally
                        {
                            webPage.IsLoading = false;
                        }
                    })
                    });

                await page.Navigation.PushAsync(webPage);
            }
        }
    }
}
