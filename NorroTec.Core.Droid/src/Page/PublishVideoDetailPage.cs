/*
 * Collects a title, description and keywords for a video file chosen elsewhere, then publishes it
 * in two server steps. The Send handler first uploads the file at filePath through TaskSendVideo,
 * and only after that succeeds confirms the upload through TaskVideoConfirm, passing the entered
 * text and the returned FileGuid. Both steps store their ApiPublishVideo client in the shared
 * apiVideo field. That field lets the Disappearing handler cancel the request in flight if the
 * page is left while IsLoading is set. ValidateFields gates the upload, and CheckKeywords adjusts
 * the keyword string sent with the confirmation.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using NorroTec.Core.View;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
	public class PublishVideoDetailPage : ContentPageBase
	{
		#region Variables

		/// <summary>
		/// Static and shared by all instances; GetInstance consults it and falls back to the
		/// protected constructor when it reports no custom entry.
		/// </summary>
		private static InstancesController<PublishVideoDetailPage> _ictrl = new InstancesController<PublishVideoDetailPage>();
		private String filePath;
		/// <summary>
		/// Most recent client created by TaskSendVideo or TaskVideoConfirm; it is null until the
		/// first send and is kept afterwards so the Disappearing handler can cancel it.
		/// </summary>
		private ApiPublishVideo apiVideo;
		private EntryView entTitle;
		private EntryView entDescription;
		private EntryView entKeywords;

		#endregion

		#region Public Properites

		public static String TitlePage
		{
			get { return AppResource.PublishVideo; }
		}

		public static String IconNamePage
		{
			get { return Utility.GetResourceNavigationBar("ic_record_video_light.png", "ic_record_video.png"); }
		}

		public static String IconNameMenu
		{
			get { return "ic_record_video_light.png"; }
		}

		public static String IconNameHome
		{
			get { return Utility.GetResourceHome("ic_record_video_light.png", "ic_record_video_dark.png"); }
		}

		#endregion

		#region Construct

		/// <summary>
		/// Unless _ictrl.HasCustom() is true, the page is built directly. Otherwise the controller
		/// is asked for one, with index 0, matching the IoCConstructor attribute below, and
		/// filePath as the argument.
		/// </summary>
		public static PublishVideoDetailPage GetInstance(String filePath)
		{
			if(!_ictrl.HasCustom())
			{
				return new PublishVideoDetailPage(filePath);
			}
			return _ictrl.GetInstance(0, filePath);
		}

		[IoCConstructor(0)]
		protected PublishVideoDetailPage(String filePath)
		{
			PreInit();
			Initialize();
			TrackAppPage("PublishVideoPage", null, null);
			// Assigned after the layout is built; it is first read when Send is pressed.
			this.filePath = filePath;
		}

		private void PreInit()
		{
			this.BackgroundColor = Color.White;
			this.Title = TitlePage;
			this.Icon = IconNamePage;
			this.BackHome = true;
		}

		private void Initialize()
		{
			this.entTitle = new EntryView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				MaxLenght = 255
			};
			var stackTitle = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Padding = new Thickness(5),
				Spacing = 0,
				Children =
			{
				new Label()
				{
					Text = AppResource.Title,
				},
				this.entTitle
			}
			};

			this.entDescription = new EntryView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				MaxLenght = 1024
			};
			var stackDescription = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Padding = new Thickness(5),
				Spacing = 0,
				Children =
			{
				new Label()
				{
					Text = AppResource.Description,
				},
				this.entDescription
			}
			};

			this.entKeywords = new EntryView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				MaxLenght = 255
			};
			var stackKeywords = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Padding = new Thickness(5),
				Spacing = 0,
				Children =
			{
				new Label()
				{
					Text = AppResource.Keywords,
				},
				this.entKeywords
			}
			};

			var btnSend = new Button
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = AppResource.Send,
			};
			btnSend.Clicked += btnSend_Clicked;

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
							stackTitle,
							stackDescription,
							stackKeywords,
							btnSend
						}
					}
				,
			};

			createLayout(page);

			this.Disappearing += RecordVideoDetailsPage_Disappearing;
		}

		#endregion

		#region Methods

		private async void btnSend_Clicked(object sender, EventArgs e)
		{
			try
			{
				// IsLoading stays true for the whole send and is reset in finally, which covers
				// the early return below and any exception.
				IsLoading = true;

				if (!await UserBase.GetInstance().IsAccessPeriodValid ())
				    return;

				// A false result leaves warning icons on the empty or malformed fields and sends
				// nothing.
				if (ValidateFields ())
				{
					var publishVideoData = new PublishVideoData ();
					publishVideoData.Title = entTitle.Text;
					publishVideoData.Description = entDescription.Text;
					publishVideoData.Keywords = entKeywords.Text;

					// The upload has to succeed first, because confirmation needs the FileGuid it
					// returns.
					var sendVideoResult = await TaskSendVideo ();
					if (sendVideoResult != null && sendVideoResult.Success)
					{
                        LoadingText = "Validando o Vídeo";
                        Boolean Validated = await TaskVideoConfirm(entTitle.Text, entDescription.Text, CheckKeywords(entKeywords.Text), sendVideoResult.FileGuid);

						if (Validated)
						{
							await DisplayAlert (AppResource.Success, AppResource.PublishVideoSuccess, AppResource.OK);
							await Navigation.PopAsync (true);
						}
						else
						{
							await DisplayAlert(AppResource.Error, AppResource.PublishVideoFail, AppResource.OK);
						}
					}
					else if(sendVideoResult != null && !sendVideoResult.Success && apiVideo.Running)
                    {
						await DisplayAlert (AppResource.Fail, sendVideoResult.ErrorMessage, AppResource.OK);
					}
                    else if(apiVideo.Running)
					{
						await DisplayAlert (AppResource.Error, AppResource.PublishVideoFail, AppResource.OK);
					}
				}
			}
			catch (ExceptionBase ex1)
			{
				// ExceptionBase messages are shown as they are, network failures get the
				// connection message, and anything else gets the generic error.
				await DisplayAlert(AppResource.Error, ex1.Message, AppResource.OK);
			}
			catch (System.Net.WebException)
			{
				await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
			}
			catch (Exception)
			{
				await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
			}
			finally
			{
				IsLoading = false;
			}
		}

		public async Task<PublishVideoResult> TaskSendVideo()
		{
			// Authentication and server are read again on every call, and a new client replaces
			// apiVideo so the Disappearing handler cancels this upload.
			var usr = new DataAuthentication().GetAuthentication();
			var srv = new DataServer().GetServer();
			apiVideo = new ApiPublishVideo(srv);
			var ret = await apiVideo.SendVideo(usr.Ticket, this.filePath);
			return ret;
		}

		public virtual async Task<Boolean> TaskVideoConfirm(String title, String description, String keywords, String fileGuid)
		{
			// PublishVideoConfirm returns its result directly, so it runs on a background task to
			// keep the UI thread free while the click handler awaits it.
			return await Task.Factory.StartNew(() =>
			{
				var usr = new DataAuthentication().GetAuthentication();
				var srv = new DataServer().GetServer();
				apiVideo = new ApiPublishVideo(srv);
				var ret = apiVideo.PublishVideoConfirm(usr.Ticket, title, description, keywords, fileGuid);
				return ret;
			});
		}

		private Boolean ValidateFields()
		{
			Boolean ret = true;

			// Clears every warning first so a field corrected since the last press loses its icon.
			// Each check below then runs without stopping early, so all bad fields are marked at
			// once.
			entTitle.IconRight = entDescription.IconRight = entKeywords.IconRight = null;
			if(String.IsNullOrEmpty(entTitle.Text))
			{
				entTitle.IconRight = ImageSource.FromFile ("ic_attention.png");
				ret = false;
			}
			if (String.IsNullOrEmpty(entDescription.Text))
			{
				entDescription.IconRight = ImageSource.FromFile("ic_attention.png");
				ret = false;
			}
			if (String.IsNullOrEmpty (entKeywords.Text))
			{
				entKeywords.IconRight = ImageSource.FromFile("ic_attention.png");
				ret = false;
			}
			else if(entKeywords.Text.Substring (0, 1) == ",")
			{
				// Keywords starting with a comma are rejected: for example ",news" fails while
				// "news," passes.
				entKeywords.IconRight = ImageSource.FromFile("ic_attention.png");
				ret = false;
			}

			return ret;
		}

		private String CheckKeywords(String keywords)
		{
			// The check ignores case, so "Mobile", "MOBILE" or "mobiles" leave the string
			// unchanged.
			if(keywords.ToLower().Contains("mobile"))
			{
				return keywords;
			}

			// Appends the Mobile keyword with exactly one separating comma. For example,
			// "news,sports" becomes "news,sports,Mobile" and "news," becomes "news,Mobile". The
			// string is non-empty here because ValidateFields rejected empty keywords.
			return $"{keywords}{(keywords.Substring(keywords.Length - 1, 1) == "," ? "Mobile" : ",Mobile")}";
		}

		private void RecordVideoDetailsPage_Disappearing(Object sender, EventArgs e)
		{
			// Only a send in progress is cancelled; apiVideo is null until the first send.
			if(IsLoading && apiVideo != null)
			{
				apiVideo.Cancel();
			}
		}

		#endregion
	}
}
