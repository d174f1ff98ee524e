/*
 * Shows a title bar with a view-all button above a horizontal carousel of recent library
 * documents. Construction builds the layout, then LoadData fetches the server and optionally
 * resolves category and tag parameters through the API. It then requests the document list sorted
 * by publish date and converts each document to an Item. A spinner is shown while loading, and an
 * empty result or error shows a tappable retry layout instead. GetInstance keeps one shared
 * instance and only reloads it on later calls.
 */
using CarouselView.FormsPlugin.Abstractions;
using CarouselView.FormsPlugin.Android;
using NorroTec.Core;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Business;
using NorroTec.Core.CellDataTemplate;
using NorroTec.Core.Data;
using NorroTec.Core.Font;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorroTec.Core.Resource;
using Xamarin.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NorroTec.Core.Page;
using NorroTec.Core.Component;

namespace NorroTec.Core.View
{
    public class LastLibraryCarouselTopView : ContentView
    {
        #region Protected Variables

        /// <summary>
        /// Main Layout
        /// </summary>
        private StackLayout layTitle, layLoading, layRefresh, layMain;

        /// <summary>
        /// Carousel for show items
        /// </summary>
        private CustomCarouselView carousel;

        /// <summary>
        /// Objects that have returned library
        /// </summary>
        private Server server;

        /// <summary>
        /// Variables passed for construction of view
        /// </summary>
        private string title;
        /// <summary>
        /// Passed with 0 to the library request; the default is 5.
        /// </summary>
        private int count;
        /// <summary>
        /// These hold names of system parameters, not values. LoadData resolves them through the
        /// API for filtering, while OpenDocumentList passes the raw names on.
        /// </summary>
        private string paramCategoriesId;
        private string paramTags;
        /// <summary>
        /// This type must declare a public static GetInstanceWithCategoriesAndTags taking two
        /// strings and returning a Page; it is found by reflection.
        /// </summary>
        private Type pageList;

        #endregion

        #region Private Variables

        CollectionBase<Item> _list = new CollectionBase<Item>();
        /// <summary>
        /// The carousel's ItemsSource points at this same collection, and LoadData clears and
        /// refills it in place. The setter raises this class's own propertyChanged event.
        /// </summary>
        private CollectionBase<Item> List
        {
            get
            {
                return _list;
            }
            set
            {
                _list = value;
                NotifyChange("List");
            }
        }

        /// <summary>
        /// Page parent 
        /// </summary>
        private ContentPageBase parentPageBase;

        /// <summary>
        /// instance
        /// </summary>
        private static LastLibraryCarouselTopView instance;

        /// <summary>
        /// Get page parent
        /// </summary>
        private ContentPageBase ParentPageBase
        {
            get
            {
                // The parent is cached on first use once attached to a ContentPageBase. While it
                // stays null it is looked up again on each access.
                if (parentPageBase == null)
                {
                    parentPageBase = getParentPageBase();
                }
                return parentPageBase;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Get instance of this class
        /// </summary>
        /// <param name="title"></param>
        /// <param name="count"></param>
        /// <param name="paramCategoriesId"></param>
        /// <param name="paramTags"></param>
        /// <param name="pageList"></param>
        /// <returns></returns>
        public static LastLibraryCarouselTopView GetInstance(string title, Type pageList, int count = 5, string paramCategoriesId = null, string paramTags = null)
        {
            // Only the first call's arguments take effect. Later calls reload the existing
            // instance with its original title, type, count and filters.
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
        /// Constructor
        /// </summary>
        /// <param name="title"></param>
        /// <param name="pageList"></param>
        /// <param name="count"></param>
        /// <param name="paramCategoriesId"></param>
        /// <param name="paramTags"></param>
        protected LastLibraryCarouselTopView(string title, Type pageList, int count = 5, string paramCategoriesId = null, string paramTags = null)
        {
            this.count = count;
            this.paramCategoriesId = paramCategoriesId;
            this.paramTags = paramTags;
            this.pageList = pageList;
            this.title = title;

            // Initialize must run first, because LoadData uses carousel and layMain, which it
            // creates.
            Initialize();
            LoadData();
        }
        #endregion

        #region Define Metodos of View
        /// <summary>
        /// Builds the fixed part: title strip then carousel inside layMain. LoadData later appends
        /// the spinner and retry layouts below them.
        /// </summary>
        protected void Initialize()
        {
            //carousel view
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

            //layout  carousel view
            layMain = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.FromHex("#e0e0e0"),
                HeightRequest = 155,
                Spacing = 0,
                Children =
                {
                    BuildTitle(),
                    carousel
                }
            };

            //contente view
            this.Content = layMain;
        }

        /// <summary>
        /// Builds the title strip, whose button opens the full document list.
        /// </summary>
        protected Xamarin.Forms.View BuildTitle()
        {
            //bnt more
            var btnMore = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                Text = AppResource.ViewAll,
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
                Children =
                                {
                                    new Label
                                    {
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.Center,
                                        FontAttributes = FontAttributes.Bold,
                                        TextColor = Color.White,
                                        Text = title
                                    },
                                    btnMore
                                }
            };

            return layTitle;
        }

        /// <summary>
        /// View loading
        /// </summary>
        /// <returns></returns>
        protected Xamarin.Forms.View BuildLoading()
        {
            // Builds the spinner layout; LoadData adds it only when layLoading is null, and its
            // finally block removes it.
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
                        Color = Color.Black,
                        IsEnabled = true,
                        IsRunning = true,
                        IsVisible = true,
                        Scale = Device.RuntimePlatform == "iOS" ? 1.6 : 1
                    },
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        TextColor = Color.Black,
                        Text =  AppResource.Loading
                    }
                }
            };

            return layLoading;
        }

        /// <summary>
        /// View refresh
        /// </summary>
        /// <returns></returns>
        protected Xamarin.Forms.View BuildRefresh()
        {
            // A new retry layout is built on each failed load.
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
                        FontFamily = FontAwesome.GetAwesomeFont(),
                        Text = FontAwesome.FARefresh
                    },
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        TextColor = Color.Black,
                        Text =  AppResource.TryAgain
                    }
                }
            };

            // Tapping anywhere in the retry layout reruns LoadData after a short delay.
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += LayRefresh_Tapped;
            layRefresh.GestureRecognizers.Add(tapGestureRecognizer);

            return layRefresh;
        }
        #endregion
        #region Manipulate Data 

        /// <summary>
        /// Load data
        /// </summary>
        protected async void LoadData()
        {
            //clear previous data from carousel
            carousel.IsVisible = false;
            // The carousel stays hidden and detached unless this load returns at least one item.
            carousel.ItemsSource = null;

            //Loading
            if (layLoading == null)
            {
                // A spinner is added only if none is present. The finally block removes it and
                // resets layLoading, so each load shows one spinner.
                layMain.Children.Add(BuildLoading());
            }

            //remove refresh of display if exists 
            if (layRefresh != null)
            {
                // Removes the retry layout from a previous failure so a new one can be added if
                // this load fails too.
                layMain.Children.Remove(layRefresh);
                layRefresh = null;
            }

            try
            {
                // Cleared before the awaits below, so the list is empty while data loads.
                List.Clear();
                //get server
                this.server = await getTaskServer();

                //param category
                string categoriesId = string.IsNullOrEmpty(paramCategoriesId) ? null : await getTaskParam(paramCategoriesId);

                //param tags
                string tags = string.IsNullOrEmpty(paramTags) ? null : await getTaskParam(paramTags);

                //list
                List.AddRange(Parse(await getTaskListLibrary(categoriesId, tags)));

                //data carousel
                if (List == null || List.Count == 0 || List[0] == null)
                {
                    // No items, or a null first item, counts as empty. layRefresh was cleared
                    // above, so this normally adds a fresh retry layout.
                    if (layRefresh == null || !layMain.Children.Contains(layRefresh))
                    {
                        //value refresh of display
                        layMain.Children.Add(BuildRefresh());
                    }
                }
                else
                {
                    // Reattaches the refilled list and shows the carousel.
                    carousel.ItemsSource = List;
                    carousel.IsVisible = true;
                }
            }
            catch
            {
                // Any failure in the server lookup, parameter lookup, list call or Parse lands
                // here and shows the retry layout.
                if (layRefresh == null || !layMain.Children.Contains(layRefresh))
                {
                    //value refresh of display
                    layMain.Children.Add(BuildRefresh());
                }
            }
            finally
            {
                // Runs on success and failure alike, so the spinner never stays after a load ends.
                if (layLoading != null)
                {
                    layMain.Children.Remove(layLoading);
                    layLoading = null;
                }
            }
        }

        /// <summary>
        /// Open Document on carousel position
        /// </summary>
        protected void OpenDocumentItem()
        {
            // The parent page's busy flag is set before opening and cleared in finally, even when
            // opening fails.
            ParentPageBase.IsLoading = true;

            try
            {
                // The carousel's current Position indexes List. An out-of-range position throws
                // and is reported by the generic alert below.
                Item item = List[carousel.Position];

                // Rebuilds a DocumentLibrary from the Item's fields for LibraryBusiness.
                DocumentLibrary documentLibrary = new DocumentLibrary()
                {
                    Type = item.Type,
                    DocumentID = item.DocumentID,
                    Url = item.Url,
                    IconURL = item.IconUrl,
                    Title = item.Title,
                    DocExt = item.DocExt
                };

                // This walks the parent chain again rather than using the cached ParentPageBase.
                LibraryBusiness libraryBusiness = LibraryBusiness.GetInstance(getParentPageBase());
                libraryBusiness.Open(documentLibrary);
            }
            catch
            {
                DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                ParentPageBase.IsLoading = false;
            }
        }

        /// <summary>
        /// Open page list
        /// </summary>
        protected async void OpenDocumentList()
        {
            // The raw parameter names are passed, not the values LoadData resolved. The first
            // Invoke argument is ignored for a static method, and GetMethod returns null if the
            // type lacks the method.
            Xamarin.Forms.Page page = (Xamarin.Forms.Page)pageList.GetMethod("GetInstanceWithCategoriesAndTags", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.InvokeMethod).Invoke(this, new object[] { paramCategoriesId, paramTags });
            // Pushes the page through the navigation reached from the content layout.
            await this.Content.Navigation.PushAsync(page);
        }

        /// <summary>
        /// Parse
        /// </summary>
        /// <param name="listDocumentLibrary"></param>
        /// <returns></returns>
        private List<Item> Parse(List<DocumentLibrary> listDocumentLibrary)
        {
            // Maps each document to one Item in the same order, with DocumentDescription becoming
            // Description.
            return listDocumentLibrary.Select(document => new Item()
            {
                DocumentID = document.DocumentID,
                Type = document.Type,
                Title = document.Title,
                Description = document.DocumentDescription,
                Url = document.Url,
                DocExt = document.DocExt,
                IconUrl = document.IconURL
            }).ToList();

        }
        #endregion

        #region Utility Area

        /// <summary>
        /// Get page parent
        /// </summary>
        /// <returns></returns>
        private ContentPageBase getParentPageBase()
        {
            Element parent = this.Parent;

            // Walks up the parents until a ContentPageBase is found; if none exists, Parent
            // becomes null at the root and null is returned.
            while (parent != null && !(parent is ContentPageBase))
            {
                parent = parent.Parent;
            }
            return (ContentPageBase)parent;
        }

        /// <summary>
        /// Display alert
        /// </summary>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="button"></param>
        private async void DisplayAlert(string title, string description, string button)
        {
            // Shows the alert on the parent page found through ParentPageBase.
            await ParentPageBase.DisplayAlert(title, description, button);
        }

        /// <summary>
        /// Handle the clicked event of btnMore
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMore_Clicked(object sender, EventArgs e)
        {
            OpenDocumentList();
        }

        /// <summary>
        /// Dims the carousel for 50 ms as tap feedback, then opens the item at its current
        /// position.
        /// </summary>
        private async void Library_Tapped(object sender, EventArgs e)
        {
            carousel.Opacity = 0.5;
            await Task.Delay(50);
            carousel.Opacity = 1;

            OpenDocumentItem();
        }

        /// <summary>
        /// LayRefresh_Tapped
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void LayRefresh_Tapped(object sender, EventArgs e)
        {
            // LoadData removes this retry layout itself, so nothing else is done here.
            await Task.Delay(50);

            //LoadData
            LoadData();
        }

        /// <summary>
        /// LayMore_Tapped
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void LayMore_Tapped(object sender, EventArgs e)
        {
            // Gives the same 50 ms dimming feedback, then opens the full list page.
            carousel.Opacity = 0.5;
            await Task.Delay(50);
            carousel.Opacity = 1;

            OpenDocumentList();
        }

        /// <summary>
        /// Runs the blocking API call on a background task. It uses the server stored by LoadData,
        /// so it must run after getTaskServer. Being virtual, subclasses can supply another source.
        /// </summary>
        protected virtual async Task<List<DocumentLibrary>> getTaskListLibrary(string categoriesId, string tags)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiDocumentsLibrary library = new ApiDocumentsLibrary(server);
                return library.GetListDocumentLibrary(new DataAuthentication().GetAuthentication().Ticket, categoriesId, tags, SortLibraryPage.SortLibraryField.SortByPublishDateAll, 0, count);
            });
        }

        /// <summary>
        /// Resolves a system parameter name to its value through ApiSysInfo with the current
        /// ticket, using the server stored by LoadData.
        /// </summary>
        protected virtual async Task<string> getTaskParam(string param)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiSysInfo sysInfo = new ApiSysInfo(server);
                return sysInfo.GetParam(new DataAuthentication().GetAuthentication().Ticket, param);
            });
        }

        /// <summary>
        /// Reads the stored server configuration on a background task.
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
        /// Sends a hit for a document with a percentage and broadcast flag; it also depends on the
        /// server set by LoadData.
        /// </summary>
        protected async Task TaskSaveHit(bool isBroadcast, int documentId, double percentage)
        {
            await Task.Factory.StartNew(() =>
            {
                ApiDocumentsLibrary library = new ApiDocumentsLibrary(server);
                library.SaveHit(new DataAuthentication().GetAuthentication().Ticket, isBroadcast, documentId, percentage);
            });
        }

        #endregion

        #region Utility Class
        /// <summary>
        /// Row model for the carousel cell template; ShowItem and ShowMore are opposites keyed on
        /// DocumentID being 0.
        /// </summary>
        protected class Item
        {
            /// <summary>
            /// ProLibraryDocumentID
            /// </summary>
            public int DocumentID { get; set; }

            /// <summary>
            /// Type
            /// </summary>
            public TypeDocument Type { get; set; }
            /// <summary>
            /// DocumentTitle
            /// </summary>
            public string Title { get; set; }

            /// <summary>
            /// DocumentDescription
            /// </summary>
            public string Description { get; set; }
            /// <summary>
            /// URLDocumentPath
            /// </summary>
            public string Url { get; set; }

            /// <summary>
            /// Extencion of document
            /// </summary>
            public string DocExt { get; set; }

            /// <summary>
            /// IconURLDocumentPath
            /// </summary>
            public string IconUrl { get; set; }

            /// <summary>
            /// IconSource
            /// </summary>
            public ImageSource IconSource
            {
                get
                {
                    // Reads the stored server on every get and puts Utility's server string in
                    // front of IconUrl: "S" and "/i.png" give "S/i.png".
                    return ImageUtility.Source(string.Format("{0}{1}", Utility.GetServerInstance(new DataServer().GetServer()), IconUrl));
                }
            }

            public bool ShowItem
            {
                get
                {
                    return this.DocumentID != 0;
                }
            }
            public bool ShowMore
            {
                get
                {
                    return this.DocumentID == 0;
                }

            }
        }
        #endregion

        #region Binding

        /// <summary>
        /// Declared on this class and distinct from the inherited PropertyChanged; NotifyChange
        /// raises only this one.
        /// </summary>
        public event PropertyChangedEventHandler propertyChanged;
        public void NotifyChange([CallerMemberName] string propertyName = "")
        {
            // Copies the handler to a local so a handler removed between the check and the call
            // cannot make it null.
            var handler = propertyChanged;
            if (handler != null)
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
