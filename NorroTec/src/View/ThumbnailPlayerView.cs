/*
 * A Xamarin.Forms view that shows one featured video as a dimmed thumbnail, with a title bar, play
 * and retry overlays, and optional title and duration labels. Construction builds the layout
 * through Initialize, GetPlayer, GetTitleBar and GetMediaDetail, then LoadData fills it. LoadData
 * fetches the server record, resolves the optional category and tag parameters, takes the first
 * library document and its video detail, and switches between the loading, play and retry
 * overlays. Tapping play runs Open, which records a hit and pushes a web page for that document,
 * using the server and documentLibrary fields that LoadData set. One static instance is kept, and
 * each later request for it only reloads data.
 */
using NorroTec.Api;
using NorroTec.Core;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using NorroTec.Core.Page;
using NorroTec.Core.Resource;
using NorroTec.Model;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorroTec.View
{
    public class ThumbnailPlayerView : ContentView
    {
        /// <summary>
        /// Chooses where the title and duration strip goes: Bar puts it below the player, Center
        /// puts it under the play icon, and None creates no strip at all.
        /// </summary>
        public enum TypeMediaDetail
        {
            None = 0,
            Bar,
            Center
        }

        /// <summary>
        /// Set at the start of every LoadData and used by all API helpers, including TaskSaveHit
        /// during Open.
        /// </summary>
        Server server;
        /// <summary>
        /// Parameter names, not values: LoadData passes each non-empty one to getTaskParam and uses
        /// the returned value as the filter.
        /// </summary>
        string paramCategoriesId;
        string paramTags;
        /// <summary>
        /// The first document of the latest list, kept so Open can record a hit and build the page
        /// URL.
        /// </summary>
        DocumentLibrary documentLibrary;
        VideoDetail videoDetail;
        LabelCustom lblDocumentTitle;
        LabelCustom lblDocumentMediaTime;
        Image imgThumbnail;
        StackLayout layDetail;
        /// <summary>
        /// LoadData keeps these three overlays in step: loading is shown while a request runs, then
        /// either play or retry is shown.
        /// </summary>
        StackLayout layLoading, layButtonPlay, layButtonRefresh;

        ContentPageBase parentPageBase;
        /// <summary>
        /// Resolved lazily on first use, because the parent chain only exists once the view is
        /// inside a page; the first result is cached.
        /// </summary>
        ContentPageBase ParentPageBase
        {
            get
            {
                if (parentPageBase == null)
                {
                    parentPageBase = getParentPageBase();
                }
                return parentPageBase;
            }
        }

        Color MediaDetailBarBackgroundColor { get => layDetail.BackgroundColor; set => layDetail.BackgroundColor = value; }

        static ThumbnailPlayerView instance;
        /// <summary>
        /// The first call builds the view from these arguments. Later calls ignore every argument
        /// and only run LoadData again on the existing instance.
        /// </summary>
        public static ThumbnailPlayerView GetInstance(string icon, string title, Type pageList, int height, string paramCategoriesId, string paramTags, TypeMediaDetail typeMediaDetail)
        {
            if (instance == null)
            {
                instance = new ThumbnailPlayerView(icon, title, pageList, height, paramCategoriesId, paramTags, typeMediaDetail);
            }
            else
            {
                instance.LoadData();
            }
            return instance;
        }

        [IoCConstructor]
        protected ThumbnailPlayerView(string icon, string title, Type pageList, int height, string paramCategoriesId, string paramTags, TypeMediaDetail typeMediaDetail)
        {
            // Both parameter names are stored before LoadData runs, because LoadData reads them.
            // Initialize must also come first, because LoadData uses the overlays it creates.
            this.paramCategoriesId = paramCategoriesId;
            this.paramTags = paramTags;
            Initialize(icon, title, pageList, height, typeMediaDetail);
            LoadData();
        }

        protected virtual void Initialize(string icon, string title, Type pageList, int height, TypeMediaDetail typeMediaDetail)
        {
            var absLayout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            // With AbsoluteLayoutFlags.All, Rectangle(1, 1, 1, 1) sizes a child at 100% of the
            // layout. The title bar is added second, so it draws on top of the player.
            absLayout.Children.Add(GetPlayer(height, typeMediaDetail), new Rectangle(1, 1, 1, 1), AbsoluteLayoutFlags.All);
            absLayout.Children.Add(GetTitleBar(icon, title, pageList), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            var layContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children = {
                    absLayout,
                }
            };
            // In Bar mode the detail strip sits below the player. In Center mode GetPlayer puts it
            // under the play icon instead. With None no detail labels are created, and LoadData
            // then skips filling them.
            if (typeMediaDetail == TypeMediaDetail.Bar)
            {
                // Adding the strip here puts it below the absolute layout, outside the thumbnail
                // area.
                layContainer.Children.Add(GetMediaDetail(typeMediaDetail));
            }
            Content = layContainer;
        }

        protected virtual Xamarin.Forms.View GetTitleBar(string icon, string title, Type pageList)
        {
            var imgTitle = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                Source = icon
            };
            var lblTitle = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Text = title,
                TextColor = Color.White,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold
            };
            var btnPlaylist = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                Text = "+ VER TODOS",
                TextColor = Color.White,
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
            };
            // Reflection finds a public static GetInstance on pageList or one of its base types
            // and calls it with no arguments. The result must be a Page, or the cast fails. The
            // target argument is ignored for a static method.
            btnPlaylist.Clicked += async (sender, e) => {
                var instance = pageList.GetMethod("GetInstance", System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).Invoke(this, null);
                await Content.Navigation.PushAsync((Xamarin.Forms.Page)instance);
            };
            var layTitleLeft = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 0, 0, 0),
                Children =
                {
                    lblTitle
                }
            };
            var layTitleRight = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5),
                Children =
                {
                    btnPlaylist
                }
            };

            // Alpha 0.6 gives a translucent black band, so the thumbnail stays visible behind the
            // title.
            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromRgba(0, 0, 0, (double)0.6),
                Children =
                {
                    layTitleLeft,
                    layTitleRight
                }
            };
        }

        protected virtual Xamarin.Forms.View GetPlayer(int height, TypeMediaDetail typeMediaDetail)
        {
            // Holds the thumbnail that LoadData sets later. AspectFill crops the image to fill the
            // requested height.
            imgThumbnail = new Image()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = height,
                Aspect = Aspect.AspectFill
            };
            var layThumbnailImages = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = height,
                Children = {
                    imgThumbnail
                }
            };
            // Created already running. Its visibility is controlled only through the enclosing
            // layLoading.
            var actility = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 60,
                HeightRequest = 60,
                Color = Color.White,
                IsEnabled = true,
                IsRunning = true,
                IsVisible = true
            };
            layLoading = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 20, 0, 0),
                Margin = new Thickness(0, 20, 0, 0),
                IsVisible = false,
                Children =
                {
                    actility,
                    new Label
                    {
                        FontSize = 12,
                        TextColor = Color.White,
                        Text = "Carregando..."
                    }
                }
            };
            // Play icon. In Center mode the detail strip is added under it, so title and duration
            // appear beneath the button.
            var image = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 60,
                HeightRequest = 60,
                Source = "ic_play.png"
            };
            layButtonPlay = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 20, 0, 0),
                Margin = new Thickness(0, 20, 0, 0),
                IsVisible = true,
                Children =
                {
                    image
                },
                Orientation = StackOrientation.Vertical
            };
            if (typeMediaDetail == TypeMediaDetail.Center)
            {
                layButtonPlay.Children.Add(GetMediaDetail(typeMediaDetail));
            }
            var tappedPlay = new TapGestureRecognizer();
            // Halving the opacity for 50 ms gives visible touch feedback before Open starts
            // navigation.
            tappedPlay.Tapped += async (sender, e) =>
            {
                layButtonPlay.Opacity = 0.5;
                await Task.Delay(50);
                layButtonPlay.Opacity = 1;
                Open();
            };
            layButtonPlay.GestureRecognizers.Add(tappedPlay);
            var imageRefreh = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 60,
                HeightRequest = 60,
                Source = "ic_refresh.png"
            };
            layButtonRefresh = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 20, 0, 0),
                Margin = new Thickness(0, 20, 0, 0),
                IsVisible = false,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    imageRefreh,
                    new Label
                    {
                        FontSize = 12,
                        TextColor = Color.White,
                        Text = "Por favor, tente novamente."
                    }
                }
            };
            var tappedRefresh = new TapGestureRecognizer();
            // Same 50 ms feedback, then a full reload. LoadData sets its own overlays, so this
            // button hides itself while the request runs.
            tappedRefresh.Tapped += async (sender, e) =>
            {
                layButtonRefresh.Opacity = 0.5;
                await Task.Delay(50);
                layButtonRefresh.Opacity = 1;
                LoadData();
            };
            layButtonRefresh.GestureRecognizers.Add(tappedRefresh);
            // A 40% black layer between the thumbnail and the controls keeps the white text and
            // icons readable.
            var layBackground = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgba(0, 0, 0, (double)0.4)
            };
            var absLayout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Black
            };
            // Children are stacked in the order they are added, each filling the whole area:
            // thumbnail, dim layer, loading, play, retry. Later children draw on top.
            absLayout.Children.Add(layThumbnailImages, new Rectangle(1, 1, 1, 1), AbsoluteLayoutFlags.All);
            absLayout.Children.Add(layBackground, new Rectangle(1, 1, 1, 1), AbsoluteLayoutFlags.All);
            absLayout.Children.Add(layLoading, new Rectangle(1, 1, 1, 1), AbsoluteLayoutFlags.All);
            absLayout.Children.Add(layButtonPlay, new Rectangle(1, 1, 1, 1), AbsoluteLayoutFlags.All);
            absLayout.Children.Add(layButtonRefresh, new Rectangle(1, 1, 1, 1), AbsoluteLayoutFlags.All);

            return absLayout;
        }

        /// <summary>
        /// Creates both labels together and stores the strip in layDetail. Bar mode gives a grey,
        /// left-aligned strip; Center mode gives a transparent, centred one.
        /// </summary>
        protected virtual Xamarin.Forms.View GetMediaDetail(TypeMediaDetail typeMediaDetail)
        {
            lblDocumentTitle = new LabelCustom
            {
                HorizontalOptions = typeMediaDetail == TypeMediaDetail.Center ? LayoutOptions.CenterAndExpand : LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start,
                MaxLines = 1,
                FontSize = 14,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            lblDocumentMediaTime = new LabelCustom
            {
                HorizontalOptions = typeMediaDetail == TypeMediaDetail.Center ? LayoutOptions.CenterAndExpand : LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start,
                MaxLines = 1,
                FontSize = 12,
                TextColor = Color.White,
                FontAttributes = FontAttributes.None,
                HorizontalTextAlignment = TextAlignment.Center
            };
            var layDuration = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = typeMediaDetail == TypeMediaDetail.Center ? Color.Transparent : Color.FromRgb(122, 122, 122),
                Padding = new Thickness(5),
                Spacing = 0,
                Children =
                {
                    lblDocumentTitle,
                    lblDocumentMediaTime
                }
            };
            layDetail = layDuration;
            return layDetail;
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it. Every exception is caught inside the
        /// method and turned into the retry overlay.
        /// </summary>
        protected virtual async void LoadData()
        {
            layLoading.IsVisible = true;
            layButtonPlay.IsVisible = false;
            layButtonRefresh.IsVisible = false;
            try
            {
                server = await getTaskServer();
                // An empty or null parameter name skips the lookup and leaves that filter null.
                string categoriesId = string.IsNullOrEmpty(paramCategoriesId) ? null : await getTaskParam(paramCategoriesId);
                string tags = string.IsNullOrEmpty(paramTags) ? null : await getTaskParam(paramTags);
                // The tag filter is the looked-up tags when they are non-empty. When both tags and
                // categoriesId are empty it falls back to "mobilevideos". Otherwise it is null.
                // For example, categoriesId "12" with no tags filters by category only.
                var listLibrary = await getTaskListLibrary(categoriesId, !string.IsNullOrEmpty(tags) ? tags : string.IsNullOrEmpty(tags) && string.IsNullOrEmpty(categoriesId) ? "mobilevideos" : null);
                // When the list is null or empty, or its first item is null, neither play nor
                // retry is shown. Only the spinner is hidden, by the finally block.
                if (listLibrary != null && listLibrary.Count > 0 && listLibrary[0] != null)
                {
                    documentLibrary = listLibrary[0];
                    videoDetail = await getTaskVideoDetail(documentLibrary.DocumentID);
                    if (videoDetail != null)
                    {
                        if (!string.IsNullOrEmpty(videoDetail.ThumbnailUrl))
                        {
                            // The URI constructor throws on a malformed URL, which lands in the
                            // catch and shows retry. The image is cached for 30 seconds.
                            var image = new UriImageSource
                            {
                                Uri = new Uri(videoDetail.ThumbnailUrl),
                                CachingEnabled = true,
                                CacheValidity = new TimeSpan(0, 0, 0, 30),
                            };
                            imgThumbnail.Source = image;
                        }
                        // The labels exist only in Bar or Center mode. Both are created together,
                        // so checking one covers the other.
                        if (lblDocumentTitle != null)
                        {
                            lblDocumentTitle.Text = videoDetail.DocumentTitle;
                            lblDocumentMediaTime.Text = videoDetail.MediaTime;
                        }
                        layButtonPlay.IsVisible = true;
                    }
                    else
                    {
                        // A document was found but had no video detail, so the user is offered a
                        // retry.
                        layButtonRefresh.IsVisible = true;
                    }
                }
            }
            catch (Exception)
            {
                layButtonRefresh.IsVisible = true;
            }
            finally
            {
                // Runs on every path, so the spinner never stays visible after a load finishes.
                layLoading.IsVisible = false;
            }
        }

        /// <summary>
        /// Expects a completed load, because it reads documentLibrary and server. The parent page's
        /// loading flag is held for the whole navigation.
        /// </summary>
        protected async void Open()
        {
            ParentPageBase.IsLoading = true;
            try
            {
                // Broadcast and Student documents are recorded at 0 percent and all other types at
                // 100. The first argument marks broadcasts.
                await TaskSaveHit(documentLibrary.Type == TypeDocument.Broadcast, documentLibrary.DocumentID, documentLibrary.Type == TypeDocument.Broadcast || documentLibrary.Type == TypeDocument.Student ? 0 : 100);
                // Appends the flag with '&', so the document URL is expected to already carry a
                // query string. The PDF flag is set when DocExt, trimmed and upper-cased, equals
                // "PDF".
                var webView = WebPage.GetInstance(string.Format("{0}&MobileVisualization=true", documentLibrary.Url), "", documentLibrary.Title,
                                                    (!string.IsNullOrEmpty(documentLibrary.DocExt) && documentLibrary.DocExt.Trim().ToUpper().Equals("PDF")), false, null, false, true, null);
                await Content.Navigation.PushAsync(webView);
            }
            catch (Exception)
            {
                // The alert helper is not awaited, so the finally block clears the loading flag
                // while the alert may still be open.
                DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                ParentPageBase.IsLoading = false;
            }
        }

        async void DisplayAlert(string title, string description, string button)
        {
            await ParentPageBase.DisplayAlert(title, description, button);
        }

        /// <summary>
        /// Starts at this view's Parent and climbs the parent chain until it reaches a
        /// ContentPageBase.
        /// </summary>
        ContentPageBase getParentPageBase()
        {
            Element parent = null;
            while (!(parent is ContentPageBase))
            {
                parent = parent == null ? Parent : parent.Parent;
            }
            return (ContentPageBase)parent;
        }

        /// <summary>
        /// Each helper runs a blocking API call on the thread pool, so the UI thread stays free.
        /// Each one also reads the authentication ticket again.
        /// </summary>
        protected virtual async Task<System.Collections.Generic.List<DocumentLibrary>> getTaskListLibrary(string categoriesId, string tags)
        {
            return await Task.Factory.StartNew(() =>
            {
                // Requests documents sorted by featured date and time. LoadData uses only the
                // first element.
                return new ApiDocumentsLibrary(server).
                    GetListDocumentLibrary(new DataAuthentication().GetAuthentication().Ticket, categoriesId, tags, SortLibraryPage.SortLibraryField.DateTimeFeatured, 0, 1);
            });
        }

        protected virtual async Task<VideoDetail> getTaskVideoDetail(int documentId)
        {
            return await Task.Factory.StartNew(() =>
            {
                return new ApiVideo(server).GetVideoDetail(new DataAuthentication().GetAuthentication().Ticket, documentId);
            });
        }

        protected virtual async Task<string> getTaskParam(string param)
        {
            return await Task.Factory.StartNew(() =>
            {
                return new ApiSysInfo(server).GetParam(new DataAuthentication().GetAuthentication().Ticket, param);
            });
        }

        protected virtual async Task<Server> getTaskServer()
        {
            return await Task.Factory.StartNew(() =>
            {
                // The DataServer is disposed as soon as the server record has been read.
                using (var dbServer = new DataServer())
                {
                    return dbServer.GetServer();
                }
            });
        }

        protected async Task TaskSaveHit(bool isBroadcast, int documentId, double percentage)
        {
            // Uses the server field set by the last LoadData, so a hit goes to the same server the
            // document came from.
            await Task.Factory.StartNew(() =>
            {
                new ApiDocumentsLibrary(server).SaveHit(new DataAuthentication().GetAuthentication().Ticket, isBroadcast, documentId, percentage);
            });
        }
    }
}
