/*
 * Lets a user open a training history by typed login or by scanned QR code, or through a third
 * button shown only when GetHasAccess returns true. The constructor sets the title and icon, then
 * starts Initialize. Initialize builds the views but awaits GetHasAccess before assigning Content,
 * so the page stays empty until that call finishes. Both lookup handlers ask the server whether
 * the user is a manager, a history admin and allowed to view the target login, and stop only
 * managers who are neither. Every server query uses the same pattern: a background task, the
 * stored server and the authentication ticket.
 */
using NorroTec.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Resource;
using NorroTec.Core.View;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorroTec.Page
{
    public class HistoricCategoryConsultPage : ContentPageBase
    {
        /// <summary>
        /// Holds the typed login that btnLogin_Clicked reads; Initialize assigns it before its
        /// first await, so it is set before the button exists.
        /// </summary>
        protected EntryView entLogin;
        /// <summary>
        /// Static, so it is shared by every instance of the page; GetInstance consults it to choose
        /// between a fresh page and the one ictrl supplies.
        /// </summary>
        private static readonly InstancesController<HistoricCategoryConsultPage> ictrl = new InstancesController<HistoricCategoryConsultPage>();

        public static string TitlePage => "Histórico";
        public static string IconNamePage => Utility.GetResourceNavigationBar("ic_history_light.png", "ic_history_dark.png");
        public static string IconNameMenu => "ic_history.png";
        public static string IconNameHome => "ic_history_home.png";

        /// <summary>
        /// Initialize is async void, so it returns at its first await, and TrackAppPage runs before
        /// the layout exists.
        /// </summary>
        [IoCConstructor]
        public HistoricCategoryConsultPage()
        {
            PreInit();
            Initialize();
            TrackAppPage("HistoricCategoryConsultPage", null, null, false, false);
        }

        /// <summary>
        /// Returns a new page when ictrl.HasCustom() is false; otherwise the page comes from
        /// ictrl.GetInstance().
        /// </summary>
        public static HistoricCategoryConsultPage GetInstance()
        {
            if (!ictrl.HasCustom())
                return new HistoricCategoryConsultPage();
            else
                return ictrl.GetInstance();
        }

        /// <summary>
        /// Virtual, so a subclass can change the title, icon or BackHome; the base constructor
        /// calls it, so an override runs before the derived constructor body.
        /// </summary>
        public virtual void PreInit()
        {
            Title = TitlePage;
            Icon = IconNamePage;
            BackHome = true;
        }

        public async void Initialize()
        {
            entLogin = new EntryView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Placeholder = "Login"
            };

            // KeyboardFlags.None turns off capitalization, spellcheck and suggestions, so the
            // login reaches the server exactly as typed.
            entLogin.entText.Keyboard = Keyboard.Create(KeyboardFlags.None);

            var btnLogin = new Button()
            {
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 275,
                Text = "Consultar Login"
            };

            btnLogin.Clicked += btnLogin_Clicked;

            var layoutLogin = new StackLayout()
            {
                Padding = 20,
                BackgroundColor = Color.White,
                Children =
                {
                    entLogin,
                    btnLogin
                }
            };

            var layoutContent = new Frame()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = 3,
                OutlineColor = Color.FromHex("#c9c9c9"),
                BackgroundColor = Color.FromHex("#dddddd"),
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 275,
                    Children =
                    {
                        layoutLogin
                    }
                }
            };

            var btnLoginQrCode = new Button()
            {
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 275,
                BackgroundColor = Color.FromHex("#dddddd"),
                Text = "Consultar QR Code"
            };
            btnLoginQrCode.Clicked += btnLoginQrCode_Clicked;

            var btnMyHistoric = new Button()
            {
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 275,
                BackgroundColor = Color.FromHex("#dddddd"),
                Text = "Ver Meu Historico",
            };
            btnMyHistoric.Clicked += btnMyHistoric_Clicked;

            // Control returns to the constructor here; the rest of this method, including
            // createLayout, runs only after the server answers, and if GetHasAccess throws, the
            // layout is never built.
            var result = await GetHasAccess();
            btnMyHistoric.IsVisible = result;

            var content = new ScrollView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(40, 10),
                    Children =
                    {
                        new StackLayout(){
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            WidthRequest = 275,
                            Padding = new Thickness(0, 10, 0, 0),
                            Children =
                            {
                                btnMyHistoric
                            }
                        },

                        layoutContent,

                        new StackLayout(){
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            WidthRequest = 275,
                            Padding = new Thickness(0, 10, 0, 0),
                            Children =
                            {
                                btnLoginQrCode
                            }
                        }
                    }
                }
            };

            var rLayout = new RelativeLayout();
            // Pins the scroll view at the origin with its width and height bound to the parent's,
            // so it fills the relative layout as the page resizes.
            rLayout.Children.Add(content, Constraint.Constant(0), Constraint.Constant(0),
                   Constraint.RelativeToParent((parent) => { return parent.Width; }),
                   Constraint.RelativeToParent((parent) => { return parent.Height; }));

            createLayout(rLayout);

        }

        private async void btnMyHistoric_Clicked(object sender, EventArgs e)
        {
            // Passes an empty login rather than a typed or scanned one, and makes none of the role
            // checks that the other two handlers make.
            var historicCategoryDetailPage = HistoricCategoryDetailPage.GetInstance("");
            await Navigation.PushAsync(historicCategoryDetailPage, true);
        }

        private async void btnLoginQrCode_Clicked(object sender, EventArgs e)
        {
            // Both role checks finish, one after the other, before the scanner opens; the scanned
            // text then goes directly to GetCanViewHistoryCatalog.
            var ismanager = await GetIsManager();
            var isadmin = await GetTaskHasHistoricCategoryAdmin();

            var scanner = DependencyService.Get<IBarCodeScanner>();
            var code = await scanner.Scan();

            var result = await GetCanViewHistoryCatalog(code);

            // Blocks only when all three conditions hold: a manager who is not an admin and lacks
            // permission sees the alert. A non-manager, or a manager who is also an admin,
            // proceeds even when the login check returns false.
            if (ismanager && !isadmin && !result)
            {
                await DisplayAlert("Historico de Treinamento", "Você não possui acesso para consultar o histórico dessa pessoa.", AppResource.OK);
                return;
            }

            var historicCategoryDetailPage = HistoricCategoryDetailPage.GetInstance(code);

            await Navigation.PushAsync(historicCategoryDetailPage, true);
        }

        private async void btnLogin_Clicked(object sender, EventArgs e)
        {
            var ismanager = await GetIsManager();
            var isadmin = await GetTaskHasHistoricCategoryAdmin();

            // Applies the same rule as the QR handler to the typed login; entLogin.Text is passed
            // unchanged, so surrounding spaces or an empty field reach the server as they are.
            var result = await GetCanViewHistoryCatalog(entLogin.Text);

            if (ismanager && !isadmin && !result)
            {
                await DisplayAlert("Historico de Treinamento", "Você não possui acesso para consultar o histórico dessa pessoa.", AppResource.OK);
                return;
            }


            var historicCategoryDetailPage = HistoricCategoryDetailPage.GetInstance(entLogin.Text);

            await Navigation.PushAsync(historicCategoryDetailPage, true);
        }

        /// <summary>
        /// AbsoluteLayoutFlags.All makes the bounds proportional, so (0, 0, 1, 1) means full width
        /// and height from the top-left. The view's background is made transparent, and the new
        /// AbsoluteLayout replaces whatever Content the page held before.
        /// </summary>
        protected void createLayout(Xamarin.Forms.View view)
        {
            AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(view, new Rectangle(0d, 0d, 1d, 1d));
            view.BackgroundColor = Color.Transparent;

            var layout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            layout.Children.Add(view);

            Content = layout;
        }

        /// <summary>
        /// Runs the blocking API call on a task from Task.Factory.StartNew so the UI thread is not
        /// held; each call reads the server and the ticket again instead of caching them.
        /// </summary>
        protected async Task<bool> GetTaskHasHistoricCategoryAdmin()
        {
            return await Task.Factory.StartNew(() =>
            {
                var dataServer = new DataServer();
                var server = dataServer.GetServer();

                var api = new ApiHistoricCategory(server);
                var dataAuthentication = new DataAuthentication();

                return api.HasTaskHasHistoricCategoryAdmin(dataAuthentication.GetAuthentication().Ticket);
            });
        }

        /// <summary>
        /// Same background pattern as the admin check, asking whether the ticket's user is a
        /// manager.
        /// </summary>
        protected async Task<bool> GetIsManager()
        {
            return await Task.Factory.StartNew(() =>
            {
                var dataServer = new DataServer();
                var server = dataServer.GetServer();

                var api = new ApiHistoricCategory(server);
                var dataAuthentication = new DataAuthentication();

                return api.IsManager(dataAuthentication.GetAuthentication().Ticket);
            });
        }

        /// <summary>
        /// Its result sets the visibility of the my-history button in Initialize.
        /// </summary>
        protected async Task<bool> GetHasAccess()
        {
            return await Task.Factory.StartNew(() =>
            {
                var dataServer = new DataServer();
                var server = dataServer.GetServer();

                var api = new ApiHistoricCategory(server);
                var dataAuthentication = new DataAuthentication();

                return api.HasAccess(dataAuthentication.GetAuthentication().Ticket);

            });

        }

        /// <summary>
        /// The only helper that takes an argument: the login whose history is requested, sent
        /// alongside the current user's ticket.
        /// </summary>
        protected async Task<bool> GetCanViewHistoryCatalog(string login)
        {
            return await Task.Factory.StartNew(() =>
            {
                var dataServer = new DataServer();
                var server = dataServer.GetServer();

                var api = new ApiHistoricCategory(server);
                var dataAuthentication = new DataAuthentication();

                return api.CanViewHistoryCatalog(dataAuthentication.GetAuthentication().Ticket, login);
            });
        }

        /// <summary>
        /// Same background-task pattern, returning the consult check for the current ticket.
        /// </summary>
        protected async Task<bool> GetTaskHasHistoricCategoryConsult()
        {
            return await Task.Factory.StartNew(() =>
            {
                var dataServer = new DataServer();
                var server = dataServer.GetServer();

                var api = new ApiHistoricCategory(server);
                var dataAuthentication = new DataAuthentication();

                return api.HasTaskHistoricCategoryConsult(dataAuthentication.GetAuthentication().Ticket);
            });
        }
    }
}
