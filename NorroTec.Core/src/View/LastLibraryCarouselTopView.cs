/*
 * Shows a titled, horizontally scrolling carousel of the newest library documents, with a spinner
 * while loading and a tap-to-retry panel when loading fails or finds nothing. GetInstance hands
 * out one shared view; building it lays out the title bar and carousel, then starts LoadData.
 * LoadData gets the server, resolves the optional category and tag parameter names into values,
 * queries the document list, maps each DocumentLibrary to an Item and refills List, which the
 * carousel then shows. The ViewAll button pushes a list page found by reflection on pageList, and
 * OpenDocumentItem opens the item at the carousel position through LibraryBusiness while the
 * parent page shows its loading state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Business;
using NorroTec.Core.CellDataTemplate;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;

namespace NorroTec.Core.View
{
    public class LastLibraryCarouselTopView : ContentView
    {
        /// <summary>
        /// LoadData clears and refills this one collection in place, so every load reuses the same
        /// object that the carousel is bound to.
        /// </summary>
        private CollectionBase<Item> _list = new CollectionBase<Item>();
        private CollectionBase<Item> List
        {
            get { return _list; }
            set
            {
                _list = value;
                NotifyChange("List");
            }
        }

        private StackLayout layTitle;
        /// <summary>
        /// layLoading and layRefresh are null while their panels are not in layMain; LoadData and
        /// its finally block keep that link, and the null checks stop a second copy of a panel from
        /// being added.
        /// </summary>
        private StackLayout layLoading;
        private StackLayout layRefresh;
        private StackLayout layMain;
        private CustomCarouselView carousel;
        private Server server;
        /// <summary>
        /// Counts LoadData calls; each call keeps its own number and acts on its results only while
        /// that number is still the latest.
        /// </summary>
        private int loadVersion;

        private string title;
        private int count;
        private string paramCategoriesId;
        private string paramTags;
        private Type pageList;
        private ContentPageBase parentPageBase;
        /// <summary>
        /// Found on the first read by walking up the element tree, then cached, so later reads
        /// return that same page even if the view has since moved.
        /// </summary>
        private ContentPageBase ParentPageBase => parentPageBase ?? (parentPageBase = getParentPageBase());

        private static LastLibraryCarouselTopView instance;
        /// <summary>
        /// Only the first call builds the view from its arguments; later calls ignore their
        /// arguments and reload the existing view with the settings it was built with, so every
        /// caller gets the same object.
        /// </summary>
        public static LastLibraryCarouselTopView GetInstance(string title, Type pageList, int count = 5, string paramCategoriesId = null, string paramTags = null)
        {
            if (instance == null)
            {
                instance = new LastLibraryCarouselTopView(title, pageList, count, paramCategoriesId, paramTags);
            }
            else
            {
                instance.LoadData();
            }
            return instance;
        }
        /// <summary>
        /// Initialize must create carousel and layMain before LoadData touches them, so this order
        /// cannot be swapped.
        /// </summary>
        protected LastLibraryCarouselTopView(string title, Type pageList, int count = 5, string paramCategoriesId = null, string paramTags = null)
        {
            this.count = count;
            this.paramCategoriesId = paramCategoriesId;
            this.paramTags = paramTags;
            this.pageList = pageList;
            this.title = title;

            Initialize();
            LoadData();
        }

        protected void Initialize()
        {
            // ItemsSource starts bound to the empty List; LoadData unbinds it at the start of each
            // reload and rebinds it only when items arrived.
            carousel = new CustomCarouselView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 111,
                ShowIndicators = true,
                ItemsSource = List,
                Orientation = CarouselViewOrientation.Horizontal,
                ItemTemplate = new CellDataTemplateLastLibraryCarouselTop()
            };

            // The fixed height of 155 is the 44-unit title bar from BuildTitle plus the carousel's
            // 111; LoadData later appends and removes the spinner and retry panels after these two
            // children.
            layMain = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.FromHex("#e0e0e0"),
                HeightRequest = 155,
                Spacing = 0,
                Children = { BuildTitle(), carousel }
            };

            // apply content
            this.Content = layMain;
        }
        /// <summary>
        /// Builds the title row, keeps it in layTitle, and wires the button to OpenDocumentList
        /// through btnMore_Clicked.
        /// </summary>
        protected Xamarin.Forms.View BuildTitle()
        {
            var lblTitle = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                Text = title
            };
            var btnMore = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                Text = Resource.AppResource.ViewAll,
                FontSize = Skin.FontSizeSmall
            };
            btnMore.Clicked += btnMore_Clicked;

            layTitle = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.FromHex("#80000000"),
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 0, 10, 0),
                HeightRequest = 44,
                Children = { lblTitle, btnMore }
            };

            return layTitle;
        }
        /// <summary>
        /// Creates the spinner panel and records it in layLoading, which LoadData treats as the
        /// sign that a spinner is already on screen.
        /// </summary>
        protected Xamarin.Forms.View BuildLoading()
        {
            layLoading = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 13,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new ActivityIndicator
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 5, 0, 0),
                        IsEnabled = true,
                        IsRunning = true,
                        IsVisible = true,
                        Color = Color.Black,
                        Scale = Device.RuntimePlatform == "iOS" ? 1.6 : 1
                    },
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        TextColor = Color.Black,
                        Text = Resource.AppResource.Loading
                    }
                }
            };

            return layLoading;
        }
        /// <summary>
        /// Creates the retry panel with an icon and the TryAgain label and records it in
        /// layRefresh; a tap anywhere on the panel runs LayRefresh_Tapped, which reloads.
        /// </summary>
        protected Xamarin.Forms.View BuildRefresh()
        {
            layRefresh = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 5, 0, 0),
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        FontSize = 36,
                        TextColor = Color.Black,
                        FontFamily = Font.FontAwesome.GetAwesomeFont(),
                        Text = Font.FontAwesome.FARefresh
                    },
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        TextColor = Color.Black,
                        Text = Resource.AppResource.TryAgain
                    }
                }
            };

            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += LayRefresh_Tapped;
            layRefresh.GestureRecognizers.Add(tapGesture);

            return layRefresh;
        }
        /// <summary>
        /// async void, so callers cannot await it and exceptions never leave it. Every failure ends
        /// in the retry panel through the catch block. A newer call supersedes an older one still
        /// running, so only the latest call fills List and updates the panels.
        /// </summary>
        protected async void LoadData()
        {
            // The number is taken before any await, so a later call counts as newer even while
            // this one is still waiting.
            int version = ++loadVersion;
            // The carousel is hidden and unbound before List is cleared, so it does not render the
            // collection while it is emptied and refilled.
            carousel.IsVisible = false;
            carousel.ItemsSource = null;
            // A spinner is added only if none is showing; an older overlapping load may already
            // have one, and this call then takes it over.
            if (layLoading == null) { layMain.Children.Add(BuildLoading()); }
            // A retry panel left by an earlier failure is dropped so it does not sit beside the
            // new spinner.
            if (layRefresh != null)
            {
                layMain.Children.Remove(layRefresh);
                layRefresh = null;
            }
            try
            {
                List.Clear();

                // server must be set first, because getTaskParam and getTaskListLibrary both build
                // their API objects from this field.
                server = await getTaskServer();

                // Empty or missing parameter names skip the lookup and pass a null filter;
                // otherwise each name is resolved to its value, one after the other.
                string categoriesId = string.IsNullOrEmpty(paramCategoriesId) ? null : await getTaskParam(paramCategoriesId);
                string tags = string.IsNullOrEmpty(paramTags) ? null : await getTaskParam(paramTags);
                var listLibrary = await getTaskListLibrary(categoriesId, tags);
                // Worked example: call A takes version 1 and awaits; a retry starts call B with
                // version 2. When A resumes, 1 != 2, so it returns before touching List, and its
                // finally leaves the spinner for B to remove.
                if (version != loadVersion) { return; }
                List.AddRange(Parse(listLibrary));

                // An empty result is handled like a failure and shows the retry panel; the
                // Contains check keeps a second panel from being added. A non-empty result rebinds
                // and shows the carousel.
                if (List is null || List.Count == 0 || List[0] is null)
                {
                    if (layRefresh is null || !layMain.Children.Contains(layRefresh))
                    {
                        layMain.Children.Add(BuildRefresh());
                    }
                }
                else
                {
                    carousel.ItemsSource = List;
                    carousel.IsVisible = true;
                }
            }
            catch
            {
                // Only the latest load may show the retry panel; a failure in a superseded call
                // adds nothing.
                if (version == loadVersion && (layRefresh is null || !layMain.Children.Contains(layRefresh)))
                {
                    layMain.Children.Add(BuildRefresh());
                }
            }
            finally
            {
                // Runs on success and failure, so the latest load always removes the spinner and
                // resets layLoading to null for the next load's check.
                if (version == loadVersion && layLoading != null)
                {
                    layMain.Children.Remove(layLoading);
                    layLoading = null;
                }
            }
        }
        protected void OpenDocumentItem()
        {
            // IsLoading is raised before the work and cleared in finally, so the page's busy state
            // resets whether Open succeeds or throws.
            ParentPageBase.IsLoading = true;
            try
            {
                // carousel.Position indexes List directly, so the carousel order must match List;
                // an out-of-range position throws and ends in the generic alert.
                Item itemSelected = List[carousel.Position];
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
            // pageList must expose a public static GetInstanceWithCategoriesAndTags taking two
            // strings and returning a Page; FlattenHierarchy lets it be inherited from a base
            // class. The raw parameter names are passed, not the values LoadData resolved from
            // them, and the this target is ignored for a static method.
            var page = (Xamarin.Forms.Page)pageList.GetMethod("GetInstanceWithCategoriesAndTags", BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod | BindingFlags.FlattenHierarchy)
                .Invoke(this, new object[] { paramCategoriesId, paramTags });
            // Pushes the page onto the navigation stack reached through this view's Content.
            await Content.Navigation.PushAsync(page);
        }

        /// <summary>
        /// Maps each DocumentLibrary to one Item in the same order, with DocumentDescription
        /// becoming Description; a null input throws, which LoadData's catch turns into the retry
        /// panel.
        /// </summary>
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
        /// Walks up Parent until it reaches a ContentPageBase. If the view is not yet in a page's
        /// tree, Parent ends as null and reading its Parent throws a NullReferenceException.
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
        /// Fire-and-forget wrapper: the alert opens on the cached parent page, and the caller goes
        /// on without waiting for it to close.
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
        /// Dims the carousel to half opacity for 50 ms as tap feedback, then opens the item at the
        /// current position.
        /// </summary>
        private async void Library_Tapped(object sender, EventArgs e)
        {
            carousel.Opacity = 0.5;
            await Task.Delay(50);
            carousel.Opacity = 1;
            OpenDocumentItem();
        }
        /// <summary>
        /// Waits 50 ms, then reloads; LoadData itself removes this retry panel.
        /// </summary>
        private async void LayRefresh_Tapped(object sender, EventArgs e)
        {
            await Task.Delay(50);
            LoadData();
        }
        /// <summary>
        /// Same 50 ms half-opacity feedback, but it then opens the full list page.
        /// </summary>
        private async void LayMore_Tapped(object sender, EventArgs e)
        {
            carousel.Opacity = 0.5;
            await Task.Delay(50);
            carousel.Opacity = 1;
            OpenDocumentList();
        }

        /// <summary>
        /// Runs the blocking document query on a worker thread, asking for count documents from
        /// index 0 sorted by publish date; null categoriesId or tags are passed through unchanged.
        /// Subclasses can override it to supply another list.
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
        /// Looks up one system parameter by name with the current authentication ticket, on a
        /// worker thread.
        /// </summary>
        protected virtual async Task<string> getTaskParam(string param)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiSysInfo apiSysInfo = new ApiSysInfo(server);
                return apiSysInfo.GetParam(new DataAuthentication().GetAuthentication().Ticket, param);
            });
        }
        /// <summary>
        /// Reads the configured server on a worker thread; LoadData stores the result in server
        /// before making any other call.
        /// </summary>
        protected virtual async Task<Server> getTaskServer()
        {
            return await Task.Factory.StartNew(() =>
            {
                DataServer dataServer = new DataServer();
                return dataServer.GetServer();
            });
        }
        /// <summary>
        /// Records a hit for documentId with the given percentage and broadcast flag; it builds its
        /// API object from the server field, so it depends on a load having set it.
        /// </summary>
        protected async Task TaskSaveHit(bool isBroadcast, int documentId, double percentage)
        {
            await Task.Factory.StartNew(() =>
            {
                ApiDocumentsLibrary documentsLibrary = new ApiDocumentsLibrary(server);
                documentsLibrary.SaveHit(new DataAuthentication().GetAuthentication().Ticket, isBroadcast, documentId, percentage);
            });
        }

        /// <summary>
        /// Carousel entry copied field by field from a DocumentLibrary.
        /// </summary>
        protected class Item
        {
            public int DocumentID { get; set; }
            public TypeDocument Type { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public string Url { get; set; }
            public string DocExt { get; set; }
            public string IconUrl { get; set; }

            public ImageSource IconSource => ImageUtility.Source(string.Format("{0}{1}", new DataServer().GetServer().GetServerInstance(), IconUrl));

            /// <summary>
            /// ShowItem and ShowMore are exact opposites keyed on DocumentID: 0 gives ShowMore true
            /// and ShowItem false, and any other id gives the reverse.
            /// </summary>
            public bool ShowItem => !(DocumentID == 0);
            public bool ShowMore => DocumentID == 0;
        }

        #region NotifyChange
        /// <summary>
        /// Raised by NotifyChange with the given name, and by the List setter with List; it is a
        /// separate member from the PropertyChanged event that Xamarin.Forms elements already have.
        /// </summary>
        public event PropertyChangedEventHandler propertyChanged;
        public void NotifyChange(string propertyName)
        {
            if (propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
