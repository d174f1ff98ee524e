/*
 * Shows one user's training history for a login: a header with name, login, domain and avatar
 * above a grouped list of categories and their items. The constructor runs PreInit, then
 * Initialize, which builds every control and starts LoadData without awaiting it. LoadData fetches
 * the detail on a background task and closes the page when there is nothing to show; otherwise it
 * fills the labels and the list. The rows are built with this page as their
 * ICellViewHistoricCategory delegate, and the delegate's OpenWebPage checks for a certificate
 * before pushing a web page for it. The inherited server field is filled once and read by both
 * fetch helpers.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Model;
using NorroTec.Core.Resource;
using NorroTec.CellView;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using NorroTec.Api;
using System.Collections.ObjectModel;
using NorroTec.Core.Page;

namespace NorroTec.Page
{
    /// <summary>
    /// Implements the cell view's delegate interface, so each row built by the list's item template
    /// can call OpenWebPage on this page.
    /// </summary>
    public class HistoricCategoryDetailPage : ContentPageBase, HistoricCategoryCellView.ICellViewHistoricCategory
    {
        /// <summary>
        /// Static and shared by both GetInstance overloads, which use it to decide whether to
        /// construct this class directly or take the instance from the controller.
        /// </summary>
        private static InstancesController<HistoricCategoryDetailPage> ictrl = new InstancesController<HistoricCategoryDetailPage>();
        public static HistoricCategoryDetailPage GetInstance()
        {
            // When HasCustom is false, the protected empty-login constructor is used.
            if (!ictrl.HasCustom())
                return new HistoricCategoryDetailPage();
            else
                return ictrl.GetInstance();
        }
        /// <summary>
        /// Chains to the login constructor with an empty login, so PreInit, Initialize and page
        /// tracking still run.
        /// </summary>
        [IoCConstructor(0)]
        protected HistoricCategoryDetailPage() : this("") { }

        [IoCConstructor(1)]
        protected HistoricCategoryDetailPage(string login) : base()
        {
            // Initialize has no await, and LoadData runs only until its first await, so the
            // constructor returns while the data load continues.
            this.PreInit();
            this.Initialize(login);
            TrackAppPage("HistoricCategoryDetailPage", login, "Login");
        }

        /// <summary>
        /// The index 1 and the one-element argument array line up with the constructor marked
        /// IoCConstructor(1), so an instance from the controller receives the same login.
        /// </summary>
        public static HistoricCategoryDetailPage GetInstance(string login)
        {
            if (!ictrl.HasCustom())
                return new HistoricCategoryDetailPage(login);
            else
                return ictrl.GetInstance(1, new object[] { login });
        }

        /// <summary>
        /// Virtual so a subclass can report a different value.
        /// </summary>
        protected virtual bool IsHomeNew
        {
            get { return true; }
        }

        /// <summary>
        /// Holds the last response from getTaskData and stays null until that fetch completes.
        /// </summary>
        protected HistoricCategoryDetail detail;
        /// <summary>
        /// Grouped list in which each group is a HistoricCategoryScreen and each row a
        /// HistoricCategoryItemScreen, as produced by SetupList.
        /// </summary>
        protected ListView lstView;
        protected Label lblName;
        protected Label lblLogin;
        protected Label lblDomain;
        protected Image imgAvatar;

        public void PreInit()
        {
            this.BackgroundColor = Color.White;
            this.Title = AppResource.Detail;
            this.BackHome = true;
            this.Icon = null;
        }

        /// <summary>
        /// Every control must exist before LoadData runs, because LoadData writes into lblName,
        /// lblLogin, lblDomain, imgAvatar and lstView.
        /// </summary>
        public async void Initialize(string login)
        {
            this.imgAvatar = new Image() { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.AspectFit, HeightRequest=128, WidthRequest = 128 };

            this.lblName = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Skin.FontNameDefault,
                FontSize = 18,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End
            };

            this.lblLogin = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                FontAttributes = FontAttributes.None,
                FontFamily = Skin.FontNameDefault,
                FontSize = 12,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End
            };

            this.lblDomain = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                FontAttributes = FontAttributes.None,
                FontFamily = Skin.FontNameDefault,
                FontSize = 12,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End
            };

            // Group headers use a fixed cell type, while rows go through
            // HistoricCategoryCellView.GetInstance with this page, so each row can reach
            // OpenWebPage.
            this.lstView = new ListView
            {
                HasUnevenRows = true,
                IsGroupingEnabled = true,
                GroupHeaderTemplate = new DataTemplate(typeof(HistoricCategoryHeaderCellView)),
                ItemTemplate = new DataTemplate(() => { return HistoricCategoryCellView.GetInstance(this); }),
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.Transparent
            };

            var lytData = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Spacing = 5,
                Children = { this.lblName, this.lblLogin, this.lblDomain}
            };

            // Places the text column on the left and the fixed 128 by 128 avatar on the right,
            // inside a 10-unit margin.
            var title = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = new Thickness(10,10,10,10),
                Children = { lytData, this.imgAvatar}
            };

            var line = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.LightGray,
                HeightRequest = 1
            };

            // Stacks the header, a one-pixel gray divider and the list with no spacing, and
            // createLayout installs the stack as the page body.
            var mainStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Spacing = 0,
                Children = { title, line, this.lstView }
            };

            this.createLayout(mainStack);

            this.LoadData(login);
        }

        private async void LoadData(string login)
        {
            try
            {
                // Raised before any await and cleared in finally, so the loading state ends on
                // success, on the empty-data exits and after any caught exception.
                this.IsLoading = true;
                // Fetched only once, then reused by getTaskData and getTaskLastCertificateDetail,
                // which both read this.server.
                if (this.server == null)
                {
                    this.server = await this.getServerAsync();
                }

                this.detail = await this.getTaskData(login);
                // There are two exits. A blank user name or an empty category list closes the page
                // here, and categories whose item counts sum to zero close it below. For example,
                // categories with 0 and 0 items give itens = 0 and the page closes, while 0 and 3
                // give 3 and the data is shown.
                if (this.detail.UserName == "" || this.detail.Categories.Count <= 0)
                {
                    await DisplayAlert("Historico de Treinamento", "Usuario sem dados de pesquisa.", AppResource.OK);
                    await Navigation.PopAsync(true);
                    return;
                }
                int itens = 0;
                foreach(HistoricCategory hc in this.detail.Categories)
                {
                    itens += hc.Items.Count;
                }
                if (itens <= 0)
                {
                    await DisplayAlert("Historico de Treinamento", "Usuario sem dados de pesquisa.", AppResource.OK);
                    await Navigation.PopAsync(true);
                    return;
                }

                // Reached only with at least one item, so the header is filled only when the page
                // stays open.
                this.lblName.Text = this.detail.UserName;
                this.lblLogin.Text = "Login: " + this.detail.Login;
                this.lblDomain.Text = "Dominio: " + this.detail.Domain;

                this.imgAvatar.Source = this.detail.AvatarUrl;

                // UserId is copied into every row because OpenWebPage needs it alongside the item
                // to look up and download the certificate.
                lstView.ItemsSource = SetupList(this.detail.Categories, this.detail.UserId);
            }
            catch (ExceptionBase eB)
            {
                // The catch order sets the message: ExceptionBase shows its own text, WebException
                // shows a connection text, and anything else shows a generic error. The page stays
                // open in all three cases.
                await DisplayAlert(AppResource.Connection, eB.Message, AppResource.OK);
            }
            catch (WebException ex)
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
                this.lstView.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Copies the model into screen objects: one group per category in input order and one row
        /// per item. For example, category A with 2 items and category B with 1 give two groups of
        /// 2 and 1 rows, each row stamped with the same UserID.
        /// </summary>
        private ObservableCollection<HistoricCategoryScreen> SetupList(List<HistoricCategory> categories, int UserID)
        {
            var hcs = new ObservableCollection<HistoricCategoryScreen>();
            foreach(HistoricCategory hc in categories)
            {
                var cat = new HistoricCategoryScreen() { 
                    HistoricCategoryID = hc.HistoricCategoryID,
                    HistoricCategoryName = hc.HistoricCategoryName
                };

                foreach(HistoricCategoryItem i in hc.Items)
                {
                    cat.Add(new HistoricCategoryItemScreen() { ItemID = i.ItemID,
                        UserID = UserID,
                        ItemName = i.ItemName, 
                        ItemType = i.ItemType, 
                        DueDate = i.DueDate,
                        ItemStatus = i.ItemStatus,
                        ItemStatusColor = i.ItemStatusColor,
                        ItemFinalizationDate = i.ItemFinalizationDate
                    });
                }
                hcs.Add(cat);
            }
            return hcs;
        }

        /// <summary>
        /// Runs the blocking API call through Task.Factory.StartNew so the awaiting UI code is not
        /// held, and reads the authentication ticket again on every call.
        /// </summary>
        protected async Task<HistoricCategoryDetail> getTaskData(string login)
        {
            return await Task<HistoricCategoryDetail>.Factory.StartNew(() =>
            {
                ApiHistoricCategory apiPendingCourses = new ApiHistoricCategory(this.server);
                string ticket = new DataAuthentication().GetAuthentication().Ticket;
                return apiPendingCourses.GetUserLoginDetail(ticket, login);
            });
        }

        /// <summary>
        /// Follows the same pattern as getTaskData. A null result is what OpenWebPage treats as
        /// having no certificate.
        /// </summary>
        protected async Task<HistoricCertificate> getTaskLastCertificateDetail(int itemID, string itemType, int userID)
        {
            return await Task<HistoricCertificate>.Factory.StartNew(() =>
            {
                ApiHistoricCategory apiPendingCourses = new ApiHistoricCategory(this.server);
                string ticket = new DataAuthentication().GetAuthentication().Ticket;
                return apiPendingCourses.GetLastCertificateDetail(ticket, itemID, itemType, userID);
            });
        }

        /// <summary>
        /// The certificate lookup serves only as a presence check. The URL that is opened is a
        /// relative handler path built from the row's ItemID and UserID, and the item name is
        /// passed as the web page's title.
        /// </summary>
        public async void OpenWebPage(HistoricCategoryItemScreen item)
        {

            try
            {
                HistoricCertificate hc = await this.getTaskLastCertificateDetail(item.ItemID, item.ItemType, item.UserID);
                if (hc == null)
                {
                    await DisplayAlert("Historico de Treinamento", "Esse curso nao possui certificado", AppResource.OK);
                    return;
                }

                string url = $@"/custom/comgascustom/web/Handlers/DownloadCertificate.ashx?iditem={item.ItemID}&userid={item.UserID}";
                var page = WebPage.GetInstance(url, "", item.ItemName, true);
                await this.Navigation.PushAsync(page, true);
            }
            catch (Exception e)
            {
                // Any failure, including one during the lookup or the navigation, ends in the
                // generic error alert.
                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
        }
    }
}
