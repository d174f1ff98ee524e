/*
 * Shows the downloadable files of one class enrollment and opens a file when it is tapped. The
 * constructor builds the view, then LoadData fetches the list on a background task, keeps it in
 * the list field and binds a sorted sequence. OpenSort stores the chosen key in sortBy and
 * re-sorts that stored list, so changing the order never refetches. Tapping a row downloads the
 * file into the app cache with the user's authentication ticket and hands the saved path to the
 * platform's file opener. Pull-to-refresh and tapping the empty-state area both rerun LoadData.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.CellView;
using NorroTec.Core.Converter;
using NorroTec.Core.Data;
using NorroTec.Core.Helpers;
using NorroTec.Core.Interfaces;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorroTec.Core.Page
{
    public class CourseFileDownloadPage : ContentPageBase
    {          
        protected int courseId;
        protected int classId;
        protected int enrollmentId;
        protected List<CourseFileDownload> list;
        protected ListView lstFiles;
        protected StackLayout layDataNotFound;
        /// <summary>
        /// Shared by every call to GetInstance; it decides whether a registered custom subclass is
        /// built instead of this page.
        /// </summary>
        private static InstancesController<CourseFileDownloadPage> ictrl = new InstancesController<CourseFileDownloadPage>();
        public static CourseFileDownloadPage GetInstance(int courseId, int classId, int enrollmentId)
        {
            // Without a custom registration the page is constructed directly; otherwise the
            // controller builds it from the same three ids, with 0 as its first argument.
            if (!ictrl.HasCustom())
            {
                return new CourseFileDownloadPage(courseId, classId, enrollmentId);
            }
            else
            {
                return ictrl.GetInstance(0, courseId, classId, enrollmentId);
            }
        }
        /// <summary>
        /// Holds the display text of the chosen sort option, which SortBy compares with the
        /// resource strings; it starts at description order.
        /// </summary>
        protected string sortBy = AppResource.Description;
        [IoCConstructor]
        protected CourseFileDownloadPage(int courseId, int classId, int enrollmentId)
        {         
            this.courseId = courseId;
            this.classId = classId;
            this.enrollmentId = enrollmentId;
                       
            // Order matters: Initialize creates lstFiles and layDataNotFound, and LoadData writes
            // to both, so the view must exist before loading starts.
            this.PreInit();
            this.Initialize();
            this.LoadData();

            // The three ids are reported as one comma-joined value, e.g. 12,34,56, next to their
            // matching field names.
            TrackAppPage(nameof(CourseFileDownloadPage), string.Join(",", courseId, classId, enrollmentId), $"{nameof(courseId)},{nameof(classId)},{nameof(enrollmentId)}");
        }

        private void PreInit()
        {
            this.Title = AppResource.CourseFileDownload;
            BackgroundColor = Color.White;
        }

        private void Initialize()
        {    
            lstFiles = new ListView() { HasUnevenRows = true, IsGroupingEnabled = false, ItemTemplate = new DataTemplate(() => { return new CellViewCourseFileDownload(); }), SeparatorVisibility = SeparatorVisibility.None, BackgroundColor = Color.Transparent, IsPullToRefreshEnabled = true };
            lstFiles.ItemTapped += this.LstFiles_ItemTapped;
            // LoadData is async void, so IsRefreshing is cleared as soon as LoadData reaches its
            // first await, not when the data arrives; the IsLoading flag covers the rest of the
            // wait.
            lstFiles.RefreshCommand = new Command(() => {
                this.LoadData();
                lstFiles.IsRefreshing = false;
            });

            // Layout Não Há Dados para Mostrar
            layDataNotFound = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                Children = {
                    new Label(){
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        Text = AppResource.DataNotFound
                    }
                },
            };

            // Método click do layout
            var tapGestureRecognizer = new TapGestureRecognizer(){ NumberOfTapsRequired = 1};
            // A brief dim to half opacity for 50 ms acknowledges the tap before the reload starts.
            tapGestureRecognizer.Tapped += async (sender, e) =>
            {
                this.Opacity = 0.5;
                await Task.Delay(50);
                this.Opacity = 1;
                this.LoadData();
            };
            this.layDataNotFound.GestureRecognizers.Add(tapGestureRecognizer);

            var tela = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = {
                    this.lstFiles,
                    this.layDataNotFound
                }
            };
            // The sort icon variant depends on whether the customization uses a light navigation
            // bar.
            ToolbarItems.Add(new ToolbarItem()
            {
                IconImageSource = CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_sort_light.png" : "ic_sort_dark.png",
                Order = ToolbarItemOrder.Primary,
                Command = new Command(() => { OpenSort(); })
            });
            this.createLayout(tela);
        }

        /// <summary>
        /// Virtual so a subclass can replace the whole loading flow; getTaskData is the separate
        /// hook for only the data source.
        /// </summary>
        protected virtual async void LoadData() 
        {
            this.IsLoading = true;
            try
            {
                this.list = await this.getTaskData();

                // The unsorted result is kept in list so that later sort changes can reorder it
                // without another request.
                this.lstFiles.ItemsSource = this.SortBy(this.list);
                // Only one of the list and the empty-state layout is visible, and the empty layout
                // is the tap target for a retry.
                this.lstFiles.IsVisible = this.list.Count > 0;
                this.layDataNotFound.IsVisible = this.list.Count == 0;
            }
            catch (ExceptionBase ex)
            {
                // ExceptionBase messages are shown as they are, a WebException gets the generic
                // connection text, and anything else gets the generic error text; IsLoading is
                // reset in every case.
                await DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
            }
            catch (WebException)
            {
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally 
            {
                this.IsLoading = false;
            }
            
        }

        /// <summary>
        /// Cancel or a dismissed sheet yields a string matching none of the options, so SortBy
        /// falls back to description order; with no list loaded the choice is only stored.
        /// </summary>
        private async void OpenSort()
        {
            sortBy = await DisplayActionSheet(AppResource.SortBy, AppResource.Cancel, null, AppResource.Description, AppResource.FileName, AppResource.FileDate, AppResource.FileSize);
            if (this.list == null)
                return;
            this.lstFiles.ItemsSource = this.SortBy(this.list);
        }

        /// <summary>
        /// The key is matched against localized resource strings because the action sheet returns
        /// the text of the tapped button. OrderBy is deferred and stable, so items with equal keys
        /// keep their server order.
        /// </summary>
        private System.Collections.IEnumerable SortBy(List<CourseFileDownload> list)
        {
            if (this.sortBy == AppResource.Description)
            {
                return list.OrderBy(item => item.Description);
            }
            else if (this.sortBy == AppResource.FileName)
            {
                return list.OrderBy(item => item.FileName);
            }
            else if (this.sortBy == AppResource.FileDate)
            {
                return list.OrderBy(item => item.UploadedDate);
            }
            else if (this.sortBy == AppResource.FileSize)
            {
                // Sizes arrive as text, so they are converted to bytes for a numeric order;
                // compared as text, "10 KB" would sort before "9 KB".
                return list.OrderBy(item => this.ParseFileSize(item.FileSize));
            }
            return list.OrderBy(item => item.Description);
        }

        /// <summary>
        /// Expects a number and a unit separated by a single space. For "1.5 MB", with ValDouble
        /// reading 1.5, the result is 1.5 × 1048576 = 1572864. Text without exactly one space, such
        /// as "512", yields 0. An unrecognized unit such as "300 B" keeps the number as bytes, and
        /// the cast truncates fractions.
        /// </summary>
        private long ParseFileSize(string fileSize)
        {
            var parts = fileSize.Split(' ');
            if (parts.Length == 2)
            {
                var amount = Utility.ValDouble(parts[0]);
                var type = parts[1];
                if (type == "GB")
                {
                    return (long)(amount * 1073741824);
                } else if (type == "MB")
                {
                    return (long)(amount * 1048576);
                } else if (type == "KB")
                {
                    return (long)(amount * 1024);
                } else
                {
                    return (long)amount;
                }
            }
            return 0;
        }

        /// <summary>
        /// The API call is synchronous, so it runs on a thread-pool task to keep the UI thread
        /// free; courseId is not part of the request.
        /// </summary>
        protected virtual async Task<List<CourseFileDownload>> getTaskData()
        {
            return await Task.Factory.StartNew( () => {
                var api = new ApiCourse(this.getServer());
                return api.GetListCourseFileDownloads(new DataAuthentication().GetAuthentication().Ticket, this.classId, this.enrollmentId);
            });
        }

        private async void LstFiles_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again to download it once more.
            this.lstFiles.SelectedItem = null;
            this.IsLoading = true;
                if (e.Item is CourseFileDownload item)
                {
                    try
                    {

                        // When storage write permission isn't granted, nothing is downloaded and
                        // only the loading flag is reset.
                        if (await Permissions<Permissions.StorageWrite>.GetPermissionAsync())
                        {
                            var client = new HttpClient();
                            // The request carries the current authentication ticket under a custom
                            // scheme, and the 30-minute timeout leaves room for large files.
                            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("PerformaToken", new DataAuthentication().GetAuthentication().Ticket);
                            client.Timeout = new TimeSpan(0, 30, 0);

                            // The cache path is normalized to end in exactly one separator, so the
                            // prefix check below can't match a sibling folder whose name merely
                            // starts with the same text.
                            var cacheDirectory = Path.GetFullPath(FileSystem.CacheDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                            var file = Path.GetFullPath(Path.Combine(cacheDirectory, item.FileName ?? string.Empty));

                            // Rejects a file name that resolves outside the cache directory, e.g.
                            // "../x". It also rejects an empty or missing name, which resolves to
                            // the directory itself and so has the same length.
                            if (!file.StartsWith(cacheDirectory, StringComparison.Ordinal) || file.Length == cacheDirectory.Length)
                            {
                                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
                                return;
                            }

                            // Any earlier copy is removed so that the file written below holds
                            // only this download.
                            if (File.Exists(file))
                                File.Delete(file);

                            var endpoint = Utility.GetServerInstance(this.getServer(), true, true) + "/" + item.DownloadURL;

                            using (var response = await client.GetAsync(endpoint))
                            {
                                // The whole body is read into memory before the status is checked.
                                byte[] fileBytes = await response.Content.ReadAsByteArrayAsync();
                                // An unsuccessful status or an empty body is treated as a failure
                                // and nothing is written or opened.
                                if (!response.IsSuccessStatusCode || fileBytes.Length == 0)
                                {
                                    await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
                                    return;
                                }
                                await File.WriteAllBytesAsync(file, fileBytes);
                            }

                            // The platform implementation registered for IFileOpen opens the saved
                            // path.
                            DependencyService.Get<IFileOpen>().OpenFile(file);
                        }
                    }
                    catch (ExceptionBase ex)
                    {
                        await DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
                    }
                    catch (WebException)
                    {
                        await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
                    }
                    finally
                    {
                        this.IsLoading = false;
                    }

                }
        }
    }
}
