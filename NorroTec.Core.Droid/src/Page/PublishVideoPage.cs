/*
 * Lets the user pick a video from the device gallery and hands it to PublishVideoDetailPage.
 * Tapping the folder image first checks storage permission through Plugin.Permissions and requests
 * it if needed. Only when permission is granted does SelectVideo fetch the platform
 * IGalleryService from DependencyService and open the gallery. The service reports the chosen path
 * through its GallerySelected event, whose handler accepts only .mov and .mp4 files and pushes the
 * detail page with that path. The event subscription is added on the first selection after the
 * page appears and removed in OnDisappearing.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Interfaces;
using NorroTec.Core.Resource;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
	public class PublishVideoPage : ContentPageBase
	{
		#region Global Variables

		/// <summary>
		/// Static and shared by all instances; GetInstance uses it only when HasCustom reports a
		/// custom entry.
		/// </summary>
		private static InstancesController<PublishVideoPage> _ictrl = new InstancesController<PublishVideoPage>();
		/// <summary>
		/// Null whenever no GallerySelected handler is attached; SelectVideo and OnDisappearing
		/// keep the two in step.
		/// </summary>
		private IGalleryService galleryService;

		#endregion

		#region Public Properites

		public static String TitlePage
		{
			get { return AppResource.PublishVideo; }
		}

		public static String IconNamePage
		{
			get { return Utility.GetResourceNavigationBar("ic_publishvideo_light.png", "ic_publishvideo.png"); }
		}

		public static String IconNameMenu
		{
			get { return "ic_publishvideo_light.png"; }
		}

		public static String IconNameHome
		{
			get { return Utility.GetResourceHome("ic_publishvideo_light.png", "ic_publishvideo_dark.png"); }
		}

		#endregion

		#region Construct

		public static PublishVideoPage GetInstance()
		{
			if(!_ictrl.HasCustom())
			{
				return new PublishVideoPage();
			}
			// The cast passes a null argument array rather than an array holding one null element.
			return _ictrl.GetInstance(0, (Object[])null);
		}

		[IoCConstructor(0)]
		protected PublishVideoPage()
		{
			PreInit();
			Initialize();
			TrackAppPage("PublishVideoPage", null, null);
		}

		private void PreInit()
		{
			BackgroundColor = Color.White;
			Title = TitlePage;
			Icon = IconNamePage;
			this.BackHome = true;
		}

        private void Initialize()
        {
			var btnSelectVideo = new Image
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 120,
				HeightRequest = 120,
				Source = "ic_folder.png"
			};
            var tapLigarOperadora = new TapGestureRecognizer();
			tapLigarOperadora.Tapped += async (sender, e) =>
			{
                // The permission is checked again on every tap, so a permission revoked since the
                // last tap is requested again.
                var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);

                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // The explanation appears only when the platform says a rationale should be
                    // shown, and it always comes before the request.
                    if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Storage))
                    {
                        await this.DisplayAlert("Acesso ao Armazenamento Externo", "É necessário acesso ao armazenamento externo para fazer o upload desse arquivo.", "OK");
                    }

                    var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Storage);

                    // If the request returns no Storage entry, the status from the first check is
                    // kept.
                    if (results.ContainsKey(Plugin.Permissions.Abstractions.Permission.Storage))
                    {
                        status = results[Plugin.Permissions.Abstractions.Permission.Storage];
                    }
                }

                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // Dims the image for 50 ms as tap feedback before the gallery opens.
                    btnSelectVideo.Opacity = .5;
                    await Task.Delay(50);
                    btnSelectVideo.Opacity = 1;
                    SelectVideo();
                }
                else if (status != Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                {
                    // Reached for any non-granted status other than Unknown; an Unknown status
                    // ends the tap with no message.
                    await this.DisplayAlert("Acesso Negado", "Tente novamente", "OK");
                }
			};
			btnSelectVideo.GestureRecognizers.Add (tapLigarOperadora);
			var lblSelectFile = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Text = AppResource.SelectVideo
			};
			var slayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(10),
				Spacing = 0,
				Children =
				{
					btnSelectVideo,
					lblSelectFile
				}
			};

			// Fixed usage tips shown below the picker; their text is written here rather than
			// taken from AppResource.
			var lblRecomendacoes = new Label
			{
				HorizontalTextAlignment = TextAlignment.Start,
				Margin = new Thickness(0,5,0,5),
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.FromHex("#5c5c5c"),
				FontSize = 22,
				Text = "Recomendações"
			};

			var lblRecomendacao1 = new Label
			{
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = Color.FromHex("#5c5c5c"),
				Text = "• Recomenda-se usar o WiFi para realização do Upload para não consumir o pacote de dados."
			};

			var lblRecomendacao2 = new Label
			{
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = Color.FromHex("#5c5c5c"),
				Text = "• Ao gravar o vídeo pelo smartphone, utilize na horizontal (modo paisagem)."
			};
			var lblRecomendacao3 = new Label
			{
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = Color.FromHex("#5c5c5c"),
				Text = "• Vídeos em altas resoluções consomem muitos recursos. Se possível, ao gravar o vídeo pelo smartphone, altere para uma resolução menor."
			};

			var stackRecomemndacoes = new StackLayout
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Margin = new Thickness(5, 15, 5, 5),
				Padding = new Thickness(10),
				Spacing = 5,
				Children =
				{
					lblRecomendacoes,
					lblRecomendacao1,
					lblRecomendacao2,
					lblRecomendacao3
				}
			};

			var stackSelectVideo = new StackLayout
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Vertical,
				Children =
				{
					slayout,
					stackRecomemndacoes
				}
			};

			var page = new ScrollView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content =
					new StackLayout
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
						Orientation = StackOrientation.Vertical,
						Padding = new Thickness(10),

						Children =
						{
							stackSelectVideo
						}
					}
			};
			createLayout(page);
		}

		#endregion

		#region Methods

		/// <summary>
		/// The gallery service is fetched and subscribed to only once per visit to the page, so repeated taps do
		/// not stack GallerySelected handlers and push the detail page twice.
		/// </summary>
		private void SelectVideo()
        {
			if (galleryService == null)
			{
				galleryService = DependencyService.Get<IGalleryService>();
				galleryService.GallerySelected += GalleryService_GallerySelected;
			}
			galleryService.SelectGallery();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Unsubscribing and clearing the field makes the next SelectVideo after the page
			// reappears fetch and subscribe again, so at most one handler is attached.
			if (galleryService != null)
			{
				galleryService.GallerySelected -= GalleryService_GallerySelected;
				galleryService = null;
			}
		}

		private async void GalleryService_GallerySelected(object sender, Events.GallerySourceEventArgs e)
		{
			// GetExtension keeps the leading dot and returns an empty string for a name without an
			// extension, which fails both checks below.
			var ext = Path.GetExtension(e.FileSelected);

			// The comparison ignores case, so "clip.MP4" is accepted while "clip.avi" gets the
			// extension alert.
			if (!(ext.Equals(".mov", StringComparison.InvariantCultureIgnoreCase) || ext.Equals(".mp4", StringComparison.InvariantCultureIgnoreCase)))
			{
				await DisplayAlert(AppResource.PublishVideo, AppResource.PublishVideoExtension, AppResource.OK);
			}
			else
			{
				// The full selected path becomes the detail page's filePath, which that page's
				// Send button later uploads.
				await Navigation.PushAsync(PublishVideoDetailPage.GetInstance(e.FileSelected), true);
			}
		}

		#endregion
	}
}
