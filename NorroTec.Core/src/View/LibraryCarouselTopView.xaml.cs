/*
 * Shows a carousel of the newest library documents using named controls that InitializeComponent
 * creates: lblTitle, carousel, layLoading and layRefresh. GetInstance shares one view, and
 * LoadData toggles the loading and retry panels, gets the server, resolves the optional category
 * and tag parameters, queries the documents and maps them to Items in list. A successful load
 * appends a trailing empty Item and nudges the carousel size to force a new layout. Taps open
 * either the item at the carousel position or a list page reached by reflection on pageList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Business;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using System.Threading.Tasks;
using NorroTec.Core.Enum;

namespace NorroTec.Core.View
{
    public partial class LibraryCarouselTopView : ContentView
    {
        private Server server;

        private int count;
        private string paramCategoriesId;
        private string paramTags;
        private Type pageList;

        private List<Item> list;
        private ContentPageBase parentPageBase;
        /// <summary>
        /// Found on the first read by walking up the element tree, then cached for later reads.
        /// </summary>
        private ContentPageBase ParentPageBase => parentPageBase ?? (parentPageBase = getParentPageBase());

        private static LibraryCarouselTopView instance;
        /// <summary>
        /// Only the first call builds the view from its arguments; later calls ignore them and
        /// reload the existing instance.
        /// </summary>
        public static LibraryCarouselTopView GetInstance(string title, Type pageList, int count = 5, string paramCategoriesId = null, string paramTags = null)
        {
            if (instance == null)
            {
                instance = new LibraryCarouselTopView(title, pageList, count, paramCategoriesId, paramTags);
            }
            else
            {
                instance.LoadData();
            }
            return instance;
        }
        protected LibraryCarouselTopView(string title, Type pageList, int count = 5, string paramCategoriesId = null, string paramTags = null)
        {
            // InitializeComponent creates the named controls, so it must run before lblTitle is
            // set and before LoadData uses the panels and the carousel.
            InitializeComponent();

            this.count = count;
            this.paramCategoriesId = paramCategoriesId;
            this.paramTags = paramTags;
            this.pageList = pageList;
            lblTitle.Text = title;

            Initialize();
            LoadData();
        }

        protected void Initialize()
        {
        }

        /// <summary>
        /// Nothing orders overlapping calls: each call that completes assigns list and toggles the
        /// panels, so whichever finishes last decides what is shown. Every exception ends in the
        /// retry panel, and none leaves this async void method.
        /// </summary>
        protected async void LoadData()
        {
            layLoading.IsVisible = true;
            layRefresh.IsVisible = false;
            try
            {
                // server is set before the parameter and list queries, which both read it.
                server = await getTaskServer();

                string categoriesId = string.IsNullOrEmpty(paramCategoriesId) ? null : await getTaskParam(paramCategoriesId);
                string tags = string.IsNullOrEmpty(paramTags) ? null : await getTaskParam(paramTags);
                list = Parse(await getTaskListLibrary(categoriesId, tags));

                if (list != null && list.Count > 0 && list[0] != null)
                {
                    // Appends an Item with DocumentID 0, which ShowMore marks; for example, 5
                    // fetched documents become 6 entries, and only the last has ShowMore true.
                    list.Add(new Item());
                    carousel.ItemsSource = this.list;
                    // Height and Width are the current rendered sizes, so each successful load
                    // sets the requests one unit below them; before the first layout both are -1,
                    // which gives requests of -2.
                    carousel.HeightRequest = carousel.Height - 1; // jeito de refazer o layout do carousel
                    carousel.WidthRequest = carousel.Width - 1;
                }
                else
                {
                    // An empty result shows the retry panel like a failure, and the carousel keeps
                    // whatever items it was showing before.
                    layRefresh.IsVisible = true;
                }
            }
            catch
            {
                layRefresh.IsVisible = true;
            }
            finally
            {
                // The spinner is hidden on every outcome.
                layLoading.IsVisible = false;
            }
        }
        protected async void OpenDocumentItem()
        {
            ParentPageBase.IsLoading = true;
            try
            {
                // Before the first successful load, list is null, so reading it throws into the
                // catch and shows the alert. If Position is on the trailing entry, a
                // DocumentLibrary with DocumentID 0 and null strings is passed to Open.
                Item itemSelected = list[carousel.Position];
                DocumentLibrary documentLibrary = new DocumentLibrary()
                {
                    Type = itemSelected.Type,
                    DocumentID = itemSelected.DocumentID,
                    Url = itemSelected.Url,
                    IconURL = itemSelected.IconUrl,
                    Title = itemSelected.Title,
                    DocExt = itemSelected.DocExt
                };
                LibraryBusiness.GetInstance(getParentPageBase()).Open(documentLibrary);
            }
            catch
            {
                DisplayAlert(Resource.AppResource.Error, Resource.AppResource.ErrorGenericMessage, Resource.AppResource.OK);
            }
            finally
            {
                ParentPageBase.IsLoading = false;
            }
        }
        protected async void OpenDocumentList()
        {
            // pageList needs a public static GetInstanceWithCategoriesAndTags(string, string) that
            // returns a Page; it receives the unresolved parameter names.
            var page = (Xamarin.Forms.Page)pageList.GetMethod("GetInstanceWithCategoriesAndTags", BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod | BindingFlags.FlattenHierarchy)
                .Invoke(this, new object[] { paramCategoriesId, paramTags });
            await Content.Navigation.PushAsync(page);
        }

        private List<Item> Parse(List<DocumentLibrary> listDocumentLibrary)
        {
            return listDocumentLibrary
                .Select(document => new Item()
                {
                    DocumentID = document.DocumentID,
                    Type = document.Type,
                    Title = document.Title,
                    Description = document.DocumentDescription,
                    Url = document.Url,
                    DocExt = document.DocExt,
                    IconUrl = document.IconURL
                })
                .ToList();
        }
        /// <summary>
        /// Throws a NullReferenceException if no ContentPageBase ancestor exists, since the walk
        /// then reads Parent on null.
        /// </summary>
        private ContentPageBase getParentPageBase()
        {
            Element parent = Parent;
            while (!(parent is ContentPageBase))
            {
                parent = parent.Parent;
            }
            return (ContentPageBase)parent;
        }
        /// <summary>
        /// Fire-and-forget alert on the cached parent page; the caller does not wait for it to
        /// close.
        /// </summary>
        private async void DisplayAlert(string title, string description, string button)
        {
            await ParentPageBase.DisplayAlert(title, description, button);
        }

        private void btnMore_Clicked(object sender, EventArgs e)
        {
            OpenDocumentList();
        }
        /// <summary>
        /// Half-opacity flash for 50 ms, then opens the item at the carousel's current position.
        /// </summary>
        private async void Library_Tapped(object sender, EventArgs e)
        {
            carousel.Opacity = 0.5;
            await Task.Delay(50);
            carousel.Opacity = 1;
            OpenDocumentItem();
        }
        private async void LayRefresh_Tapped(object sender, EventArgs e)
        {
            await Task.Delay(50);
            LoadData();
        }
        private async void LayMore_Tapped(object sender, EventArgs e)
        {
            carousel.Opacity = 0.5;
            await Task.Delay(50);
            carousel.Opacity = 1;
            OpenDocumentList();
        }

        /// <summary>
        /// Runs the blocking query on a worker thread, asking for count documents from index 0 by
        /// publish date; it reads server, so LoadData sets that first.
        /// </summary>
        protected virtual async Task<List<DocumentLibrary>> getTaskListLibrary(string categoriesId, string tags)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiDocumentsLibrary documentsLibrary = new ApiDocumentsLibrary(server);
                return documentsLibrary.GetListDocumentLibrary(
                    new DataAuthentication().GetAuthentication().Ticket,
                    categoriesId,
                    tags,
                    Page.SortLibraryPage.SortLibraryField.SortByPublishDateAll,
                    0,
                    count);
            });
        }
        /// <summary>
        /// Resolves one system parameter name to its value with the current ticket, on a worker
        /// thread.
        /// </summary>
        protected virtual async Task<string> getTaskParam(string param)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiSysInfo apiSysInfo = new ApiSysInfo(server);
                return apiSysInfo.GetParam(new DataAuthentication().GetAuthentication().Ticket, param);
            });
        }
        protected virtual async Task<Server> getTaskServer()
        {
            return await Task.Factory.StartNew(() =>
            {
                DataServer dataServer = new DataServer();
                return dataServer.GetServer();
            });
        }
        /// <summary>
        /// Sends a hit record for documentId through the server held in the server field.
        /// </summary>
        protected async Task TaskSaveHit(bool isBroadcast, int documentId, double percentage)
        {
            await Task.Factory.StartNew(() =>
            {
                ApiDocumentsLibrary documentsLibrary = new ApiDocumentsLibrary(server);
                documentsLibrary.SaveHit(new DataAuthentication().GetAuthentication().Ticket, isBroadcast, documentId, percentage);
            });
        }

        protected class Item
        {
            public int DocumentID { get; set; }
            public TypeDocument Type { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public string Url { get; set; }
            public string DocExt { get; set; }
            public string IconUrl { get; set; }

            /// <summary>
            /// Rebuilt on every read by fetching the server again and placing its instance prefix
            /// directly before IconUrl.
            /// </summary>
            public ImageSource IconSource => ImageUtility.Source(string.Format("{0}{1}", new DataServer().GetServer().GetServerInstance(), IconUrl));

            /// <summary>
            /// DocumentID 0 marks the trailing entry that LoadData appends: ShowMore is true for
            /// it, and ShowItem is true for any non-zero id.
            /// </summary>
            public bool ShowItem => !(DocumentID == 0);
            public bool ShowMore => DocumentID == 0;
        }
    }
}
