/*
 * Start page of video publishing: a folder image to pick a video, plus static recording tips.
 * Tapping the image asks for storage read permission, flashes the image and calls SelectVideo.
 * SelectVideo attaches this page's handler to the gallery service from DependencyService and opens
 * the picker. When the service raises GallerySelected, a .mov or .mp4 path opens
 * PublishVideoDetailPage with that path, and any other file shows an extension alert. The static
 * subscribedPage is shared by all instances and tracks which page's handler is attached.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using NorroTec.Core.Base;
using NorroTec.Core.Events;
using NorroTec.Core.Helpers;
using NorroTec.Core.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
    public class PublishVideoPage : ContentPageBase
    {
        #region Propriedades

        /// <summary>
        /// Resolved on the first SelectVideo call and kept. That lets another page detach this
        /// page's handler later through the same reference.
        /// </summary>
        private IGalleryService galleryService;
        /// <summary>
        /// The page whose handler is currently attached to the shared gallery service.
        /// </summary>
        private static PublishVideoPage subscribedPage;
        /// <summary>
        /// When HasCustom() is true, GetInstance lets it build the page; otherwise a plain instance
        /// is created.
        /// </summary>
        private static InstancesController<PublishVideoPage> ictrl = new InstancesController<PublishVideoPage>();

        #endregion

        #region Métodos Públicos

        public static string TitlePage { get { return NorroTec.Core.Resource.AppResource.PublishVideo; } }
        public static string IconNamePage { get { return Utility.GetResourceNavigationBar("ic_publishvideo_light.png", "ic_publishvideo.png"); } }
        public static string IconNameMenu { get { return "ic_publishvideo_light.png"; } }
        public static string IconNameHome { get { return Utility.GetResourceHome("ic_publishvideo_light.png", "ic_publishvideo_dark.png"); } }

        public static PublishVideoPage GetInstance()
        {
            return (PublishVideoPage)(!ictrl.HasCustom() ? new PublishVideoPage() : ictrl.GetInstance());
        }

        #endregion

        #region Construtores

        [IoCConstructor(0)]
        protected PublishVideoPage()
        {
            this.PreInit();
            this.Initialize();

            // Reports the same page name that PublishVideoDetailPage tracks.
            TrackAppPage("PublishVideoPage");
        }

        #endregion

        #region Métodos

        private void PreInit()
        {
            BackgroundColor = Color.White;
            Title = TitlePage;
            Icon = IconNamePage;
            BackHome = true;
        }

        private void Initialize()
        {
            Image btnSelectVideo = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 120,
                HeightRequest = 120,
                Source = ImageSource.FromFile("ic_folder.png")
            };

            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += async (sender, e) =>
            {
                // Without read permission the tap only shows a denial alert and the gallery is not
                // opened.
                if (await Permissions<Permissions.StorageRead>.GetPermissionAsync())
                {
                    // A brief 50 ms dim of the image is the only tap feedback before the picker
                    // opens.
                    btnSelectVideo.Opacity = 0.5;
                    await Task.Delay(50);
                    btnSelectVideo.Opacity = 1;
                    this.SelectVideo();
                }
                else
                {
                    await base.DisplayAlert("Acesso Negado", "Tente novamente", "OK");
                }
            };

            btnSelectVideo.GestureRecognizers.Add(tapGesture);

            Label lblSelectVideo = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = Resource.AppResource.SelectVideo
            };

            StackLayout frmSelectVideo = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = 10,
                Spacing = 0,
                Children = {
                    btnSelectVideo,
                    lblSelectVideo
                }
            };

            // Fixed guidance text shown under the picker. It takes no part in selection.
            StackLayout frmRecomendacoes = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(5, 15, 5, 5),
                Padding = 10,
                Spacing = 5,
                Children =
                {
                    new Label()
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        Margin = new Thickness(0, 5),
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.FromHex("#5c5c5c"),
                        FontSize = 22,
                        Text = "Recomendações"
                    },
                    new Label()
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        TextColor = Color.FromHex("#5c5c5c"),
                        Text = "• Recomenda-se usar o WiFi para realização do Upload para não consumir o pacote de dados."
                    },
                    new Label()
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        TextColor = Color.FromHex("#5c5c5c"),
                        Text = "• Ao gravar o vídeo pelo smartphone, utilize na horizontal (modo paisagem)."
                    },
                    new Label()
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        TextColor = Color.FromHex("#5c5c5c"),
                        Text = "• Vídeos em altas resoluções consomem muitos recursos. Se possível, ao gravar o vídeo pelo smartphone, altere para uma resolução menor."
                    }
                }
            };

            StackLayout frmConteudo = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = {
                    frmSelectVideo,
                    frmRecomendacoes
                }
            };

            ScrollView scrollView = new ScrollView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            scrollView.Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = 10,
                Children = {
                    frmConteudo
                }
            };

            createLayout(scrollView);
        }

        #endregion

        #region Metodos

        private void SelectVideo()
        {
            // Only one page at a time keeps a GallerySelected handler on the shared service, so
            // repeated taps or pages never add duplicate handlers. A duplicate handler would push
            // the details page more than once for a single selection.
            if (galleryService == null)
            {
                // By default DependencyService.Get returns one global instance, so every page
                // talks to the same service object and its single GallerySelected event.
                galleryService = DependencyService.Get<IGalleryService>();
            }

            if (subscribedPage != this)
            {
                if (subscribedPage != null)
                {
                    // The previous page's handler is removed through that page's own field.
                    // Example: page A is subscribed and page B is tapped, so A's handler goes, B's
                    // is added, and subscribedPage becomes B. Another tap on B skips this block.
                    subscribedPage.galleryService.GallerySelected -= subscribedPage.GalleryService_GallerySelected;
                }

                galleryService.GallerySelected += GalleryService_GallerySelected;
                subscribedPage = this;
            }

            // Opens the picker on every tap, whether or not the subscription changed.
            galleryService.SelectGallery();
        }

        #endregion

        #region Eventos        

        /// <summary>
        /// Path.GetExtension includes the dot and the comparison ignores case, so "clip.MP4" is
        /// accepted. A path without an extension gives an empty string and gets the alert.
        /// </summary>
        private async void GalleryService_GallerySelected(object sender, GallerySourceEventArgs e)
        {
            if (Path.GetExtension(e.FileSelected).Equals(".mov", StringComparison.InvariantCultureIgnoreCase) || Path.GetExtension(e.FileSelected).Equals(".mp4", StringComparison.InvariantCultureIgnoreCase))
            {
                // The chosen path is passed to the details page, which does the upload and
                // confirm.
                await Navigation.PushAsync(PublishVideoDetailPage.GetInstance(e.FileSelected));
            }
            else
            {
                await DisplayAlert(Resource.AppResource.PublishVideo, Resource.AppResource.PublishVideoExtension, Resource.AppResource.OK);
            }
        }

        #endregion
    }
}
