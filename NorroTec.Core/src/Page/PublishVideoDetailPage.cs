/*
 * Collects a title, description and keywords for one video file and publishes it to the server in
 * two steps. The constructor builds the form. Tapping Send checks the user's access period and the
 * fields, uploads the file through TaskSendVideo, then confirms the upload through
 * TaskVideoConfirm with the returned file GUID and a keyword list that always mentions "mobile".
 * The apiVideo field holds whichever ApiPublishVideo client ran last, so the result branches can
 * read its Running flag and leaving the page mid-send can cancel it. IsLoading brackets the whole
 * send and is reset in finally.
 */
using System;
using System.Threading.Tasks;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Interfaces;
using NorroTec.Core.Model;
using NorroTec.Core.View;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
    public class PublishVideoDetailPage : ContentPageBase
    {
        #region Propriedades

        /// <summary>
        /// Shared by every instance. When HasCustom() is true, GetInstance hands construction to it
        /// with index 0, the same index that marks the constructor below, plus the file path.
        /// Otherwise the page is built directly.
        /// </summary>
        private static InstancesController<PublishVideoDetailPage> ictrl = new InstancesController<PublishVideoDetailPage>();

        /// <summary>
        /// Path of the video to upload. Only TaskSendVideo reads it, at Send time.
        /// </summary>
        private string filePath;
        /// <summary>
        /// Client of the current or last request. It is replaced by each of the two API steps, so
        /// Cancel and Running always refer to the most recent step.
        /// </summary>
        private ApiPublishVideo apiVideo;
        private EntryView entTitle;
        private EntryView entDescription;
        private EntryView entKeywords;

        #endregion

        #region Métodos Públicos

        public static string TitlePage { get { return NorroTec.Core.Resource.AppResource.PublishVideo; } }
        public static string IconNamePage { get { return Utility.GetResourceNavigationBar("ic_record_video_light.png", "ic_record_video.png"); } }
        public static string IconNameMenu { get { return "ic_record_video_light.png"; } }
        public static string IconNameHome { get { return Utility.GetResourceHome("ic_record_video_light.png", "ic_record_video_dark.png"); } }

        public static PublishVideoDetailPage GetInstance(string filePath)
        {
            return (PublishVideoDetailPage)(!ictrl.HasCustom() ? new PublishVideoDetailPage(filePath) : ictrl.GetInstance(0, filePath));
        }

        #endregion

        #region Construtores

        [IoCConstructor(0)]
        protected PublishVideoDetailPage(string filePath)
        {
            this.PreInit();
            this.Initialize();

            TrackAppPage("PublishVideoPage");

            // Assigned after the layout is built. That order is harmless because nothing reads the
            // path until Send is clicked.
            this.filePath = filePath;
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
            // Title and keywords are limited to 255 characters and the description to 1024.
            entTitle = new EntryView { HorizontalOptions = LayoutOptions.FillAndExpand, MaxLenght = 255 };
            StackLayout frmTitle = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(5),
                Spacing = 0,
                Children = {
                    new Label()
                    {
                        Text = Resource.AppResource.Title
                    },
                    entTitle
                }
            };

            entDescription = new EntryView { HorizontalOptions = LayoutOptions.FillAndExpand, MaxLenght = 1024 };
            StackLayout frmDescription = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(5),
                Spacing = 0,
                Children = {
                    new Label()
                    {
                        Text = Resource.AppResource.Description
                    },
                    entDescription
                }
            };

            entKeywords = new EntryView { HorizontalOptions = LayoutOptions.FillAndExpand, MaxLenght = 255 };
            StackLayout frmKeywords = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(5),
                Spacing = 0,
                Children = {
                    new Label()
                    {
                        Text = Resource.AppResource.Keywords
                    },
                    entKeywords
                }
            };

            Button btnSend = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = Resource.AppResource.Send,
            };
            btnSend.Clicked += btnSend_Clicked;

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
                    frmTitle,
                    frmDescription,
                    frmKeywords,
                    btnSend
                }
            };

            createLayout(scrollView);

            // Hooked so that leaving the page while a send is in progress cancels the running
            // request.
            Disappearing += RecordVideoDetailsPage_Disappearing;
        }

        #endregion

        #region Eventos

        private async void btnSend_Clicked(object sender, EventArgs e)
        {
            IsLoading = true;

            try
            {
                PublishVideoResult result;

                // An invalid access period ends the handler with no message of its own. The
                // finally block still clears IsLoading.
                if (await UserBase.GetInstance().IsAccessPeriodValid() == false)
                    return;

                if (ValidateFields())
                {
                    PublishVideoData videoData = new PublishVideoData()
                    {
                        Title = entTitle.Text,
                        Description = entDescription.Text,
                        Keywords = entKeywords.Text
                    };

                    // The upload runs first. Only a result that is non-null and successful carries
                    // a FileGuid on to the confirm step.
                    result = await this.TaskSendVideo();
                    if (result != null && result.Success)
                    {
                        // Replaces the busy text for the confirm step, which can take a while
                        // after the upload.
                        LoadingText = "Validando o Vídeo";
                        // Keywords pass through CheckKeywords, so "a,b" is confirmed as
                        // "a,b,Mobile".
                        if (await TaskVideoConfirm(entTitle.Text, entDescription.Text, this.CheckKeywords(entKeywords.Text), result.FileGuid))
                        {
                            await base.DisplayAlert(Resource.AppResource.Success, Resource.AppResource.PublishVideoSuccess, Resource.AppResource.OK);
                            // The page closes only after a confirmed publish. A failed confirm
                            // keeps the form filled in so the user can retry.
                            await this.Navigation.PopAsync();
                        }
                        else
                        {
                            await base.DisplayAlert(Resource.AppResource.Error, Resource.AppResource.PublishVideoFail, Resource.AppResource.OK);
                        }
                    }
                    else
                    {
                        // Both failure alerts are shown only while apiVideo.Running is true;
                        // otherwise nothing is shown. A failed result shows the server's own
                        // ErrorMessage. A null result falls through to the generic failure text.
                        if (result != null && result.Success == false && apiVideo.Running)
                        {
                            await base.DisplayAlert(Resource.AppResource.Fail, result.ErrorMessage, Resource.AppResource.OK);
                        }
                        else
                        {
                            if (apiVideo.Running)
                                await base.DisplayAlert(Resource.AppResource.Error, Resource.AppResource.PublishVideoFail, Resource.AppResource.OK);
                        }
                    }
                }
            }
            catch (ExceptionBase exBase)
            {
                // The catches are ordered from most to least specific. ExceptionBase messages are
                // shown verbatim, WebException gets the connection message, and anything else gets
                // the generic one.
                await base.DisplayAlert(Resource.AppResource.Error, exBase.Message, Resource.AppResource.OK);
            }
            catch (System.Net.WebException)
            {
                await base.DisplayAlert(Resource.AppResource.Connection, Resource.AppResource.ConnectionError, Resource.AppResource.OK);
            }
            catch (Exception)
            {
                await base.DisplayAlert(Resource.AppResource.Error, Resource.AppResource.ErrorGenericMessage, Resource.AppResource.OK);
            }
            finally
            {
                // This runs on every path, including the early return for an invalid access
                // period.
                IsLoading = false;
            }
        }

        #endregion

        #region APIs

        /// <summary>
        /// Builds a new client from the configured server and stores it in apiVideo before
        /// awaiting. That lets the Disappearing handler cancel the upload while it is in flight.
        /// The current authentication ticket goes with the file path.
        /// </summary>
        public async Task<PublishVideoResult> TaskSendVideo()
        {
            apiVideo = new ApiPublishVideo(new DataServer().GetServer());
            return await apiVideo.SendVideo(new DataAuthentication().GetAuthentication().Ticket, filePath);
        }

        /// <summary>
        /// Runs the synchronous PublishVideoConfirm on a worker thread through
        /// Task.Factory.StartNew, so the UI stays responsive. It also swaps apiVideo for a fresh
        /// client, so cancelling during this step targets the confirm call. It is virtual, so a
        /// subclass can replace the confirm step.
        /// </summary>
        public virtual async Task<bool> TaskVideoConfirm(string title, string description, string keywords, string fileGuid)
        {
            return await Task.Factory.StartNew(() =>
            {
                apiVideo = new ApiPublishVideo(new DataServer().GetServer());
                return apiVideo.PublishVideoConfirm(new DataAuthentication().GetAuthentication().Ticket, title, description, keywords, fileGuid);
            });
        }

        #endregion

        #region Métodos

        private bool ValidateFields()
        {
            bool retorno = true;

            // All warning icons are cleared first, so a field the user has since corrected loses
            // its marker.
            entTitle.IconRight = entDescription.IconRight = entKeywords.IconRight = null;

            // Every field is checked without stopping early, so all invalid fields are marked in
            // one pass.
            if (string.IsNullOrEmpty(entTitle.Text))
            {
                entTitle.IconRight = ImageSource.FromFile("ic_attention.png");
                retorno = false;
            }
            if (string.IsNullOrEmpty(entDescription.Text))
            {
                entDescription.IconRight = ImageSource.FromFile("ic_attention.png");
                retorno = false;
            }
            if (string.IsNullOrEmpty(entKeywords.Text))
            {
                entKeywords.IconRight = ImageSource.FromFile("ic_attention.png");
                retorno = false;
            }
            else if (entKeywords.Text.Substring(0, 1) == ",")
            {
                // A keyword list starting with a comma, such as ",a", is rejected. Substring(0, 1)
                // cannot fail here because empty text was handled by the branch above.
                entKeywords.IconRight = ImageSource.FromFile("ic_attention.png");
                retorno = false;
            }
            return retorno;
        }

        /// <summary>
        /// A case-insensitive match of "mobile" anywhere, even inside a longer word, returns the
        /// text unchanged. Otherwise "Mobile" is appended without doubling a comma: "a,b," becomes
        /// "a,b,Mobile" and "a" becomes "a,Mobile". ValidateFields has already rejected empty text,
        /// so reading the last character is in range.
        /// </summary>
        private string CheckKeywords(string keywords)
        {
            if (keywords.ToLower().Contains("mobile"))
            {
                return keywords;
            }
            else
            {
                return keywords + (keywords.Substring(keywords.Length - 1, 1) == "," ? "Mobile" : ",Mobile");
            }
        }

        private void RecordVideoDetailsPage_Disappearing(object sender, EventArgs e)
        {
            // Cancels only while a send is in progress. A page closed after finishing leaves its
            // finished client alone.
            if (this.IsLoading)
            {
                if (apiVideo != null)
                {
                    apiVideo.Cancel();
                }
            }
        }

        #endregion
    }
}
