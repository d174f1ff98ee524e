/*
 * Builds the app's home screen as a Xamarin.Forms page: a custom navigation title bar plus four
 * tiles that open the courses, library, notifications and about pages. Pages are obtained through
 * the static GetInstance overloads, which either construct the page directly or hand off to a
 * shared instance controller when a custom registration exists. The one-argument constructor sets
 * title and icon, then Initialize picks one of three layouts (new home, phone list, tablet grid)
 * from feature flags and the device idiom. All three layouts ask the server, off the UI thread,
 * whether the library tile should open the category page or the plain list, and only install their
 * content once that answer arrives.
 */
namespace NorroTec.Core.Page
{
    using NorroTec.Core.Api;
    using NorroTec.Core.Base;
    using NorroTec.Core.Data;
    using NorroTec.Core.Enum;
    using NorroTec.Core.View;
    using System;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using static NorroTec.Core.Page.ListCategoryLibraryPage;
    using static NorroTec.Core.Page.ListLibraryPage;

    public class HomePage : ContentPageBase
    {
        public static string TitlePage
        {
            get
            {
                return Resource.AppResource.Home;
            }
        }

        public static string IconNamePage
        {
            get
            {
                // Resolves the navigation-bar icon by giving Utility both a light and a dark file
                // name and letting it choose, unlike IconNameMenu below, which always returns the
                // light file.
                return Utility.GetResourceNavigationBar("ic_home_light.png", "ic_home_dark.png");
            }
        }

        public static string IconNameMenu
        {
            get
            {
                return "ic_home_light.png";
            }
        }

        public static string IconNameHome
        {
            get
            {
                // Same light/dark pair as the navigation icon, but resolved through the
                // home-specific helper, so the home tile icon can differ from the bar icon.
                return Utility.GetResourceHome("ic_home_light.png", "ic_home_dark.png");
            }
        }

        /// <summary>
        /// Subclasses can override this to false to keep the phone/tablet layouts even when the
        /// NewHome functionality is enabled; both conditions must hold for the new layout.
        /// </summary>
        protected virtual bool IsHomeNew
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// One controller shared by every HomePage and subclass; both GetInstance overloads consult
        /// it.
        /// </summary>
        protected static InstancesController<HomePage> ictrl = new InstancesController<HomePage>();
        public static HomePage GetInstance()
        {
            // With no custom registration the page is built directly; otherwise the controller
            // builds it, and the index passed (0 here, 1 below) matches the number in the
            // IoCConstructor attribute of the constructor to use.
            if (!ictrl.HasCustom())
            {
                return new HomePage();
            }
            return ictrl.GetInstance(0, null);
        }

        [IoCConstructor(0)]
        protected HomePage() { }

        public static HomePage GetInstance(IHomePage delegateHomePage)
        {
            if (!ictrl.HasCustom())
            {
                return new HomePage(delegateHomePage);
            }
            // The delegate is wrapped in an argument array so the controller can forward it to
            // constructor 1.
            return ictrl.GetInstance(1, new object[] { delegateHomePage });
        }

        [IoCConstructor(1)]
        protected HomePage(IHomePage delegateHomePage)
        {
            // Title and Icon are set first so they are in place before Initialize builds the title
            // view from TitlePage.
            PreInit();
            Initialize(delegateHomePage);
            // The layout methods are async void and return to this constructor at their first
            // await, so tracking usually runs before the library lookup finishes and before any
            // content is set.
            TrackAppPage(nameof(HomePage), null, null, false, false);
        }

        public virtual void PreInit()
        {
            Title = TitlePage;
            Icon = IconNamePage;
        }

        public virtual void Initialize(IHomePage delegateHomePage)
        {
            SetNavigationBar();
            // The new home layout takes priority over the idiom check; the 200 passed here is the
            // heightThumbnailPlayerView argument.
            if (IsHomeNew && Functionality.ValidateFunctionality(TypeFunctionality.NewHome))
            {
                GetHomeNewLayout(delegateHomePage, 200);
                return;
            }
            // Any idiom other than Phone, such as Tablet or Desktop, falls through to the tablet
            // layout.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                TargetIdiomPhone(delegateHomePage);
                return;
            }
            TargetIdiomTablet(delegateHomePage);
        }

        protected virtual void SetNavigationBar()
        {
            StackLayout stackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, Device.RuntimePlatform == Device.Android ? 8 : 0, 0)
            };

            // The title is added before the right button, and because the label fills and expands
            // horizontally the button is pushed to the right edge.
            stackLayout.Children.Add(GetNavigationTitle());
            stackLayout.Children.Add(GetNavigationRightButton());

            NavigationPage.SetTitleView(this, stackLayout);
        }

        protected virtual View GetNavigationTitle()
        {
            return new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = Device.RuntimePlatform == Device.Android ? TextAlignment.Start : TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = TitlePage,
                FontSize = Device.RuntimePlatform == Device.Android ? Device.GetNamedSize(NamedSize.Large, typeof(Label)) : Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                FontAttributes = Device.RuntimePlatform == Device.Android ? FontAttributes.None : FontAttributes.Bold,
                TextColor = CustomizationApp.GetCustomization().NavigationBarTextColor
            };
        }

        protected virtual View GetNavigationRightButton()
        {
            // When MeetingAlert is off an empty BoxView is returned instead, so the title bar
            // always holds exactly two children.
            if (Functionality.ValidateFunctionality(TypeFunctionality.MeetingAlert))
            {
                return NavigationAlertButton.GetInstance();
            }
            return new BoxView();
        }

        protected virtual async void TargetIdiomPhone(IHomePage delegateHomePage)
        {
            Color backgroundColor = CustomizationApp.GetCustomization().HomeBackgroundColor;
            Color textColor = CustomizationApp.GetCustomization().HomeTextColor;
            // With DetailCourse enabled the courses tile opens ListCoursesPage, otherwise
            // ListCoursesAllPage; the tablet and new layouts repeat this choice.
            Type typeListCoursesPage = Functionality.ValidateFunctionality(TypeFunctionality.DetailCourse) ? typeof(ListCoursesPage) : typeof(ListCoursesAllPage);

            StackLayout stackLayout1 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };

            // The four tiles share one base color passed through GetColorCorrectionFactor with
            // factors 1, 0.9, 0.8 and 0.7 in order, so each tile gets its own variant of the home
            // background.
            stackLayout1.Children.Add(GetTargetIdiomPhoneHomeButton(delegateHomePage, typeListCoursesPage, Utility.GetColorCorrectionFactor(backgroundColor, 1), textColor, ListCoursesPage.IconNameHome, ListCoursesPage.TitlePage));
            // Building the library tile waits for the server lookup; the courses tile is already
            // in the stack, but nothing is shown until createLayout runs after all four tiles are
            // added.
            stackLayout1.Children.Add(GetTargetIdiomPhoneHomeButton(delegateHomePage, await GetTypeLibrary(), Utility.GetColorCorrectionFactor(backgroundColor, 0.9f), textColor, ListLibraryPage.IconNameHome, ListLibraryPage.TitlePage));
            stackLayout1.Children.Add(GetTargetIdiomPhoneHomeButton(delegateHomePage, typeof(ListNotificationAppPage), Utility.GetColorCorrectionFactor(backgroundColor, 0.8f), textColor, ListNotificationAppPage.IconNameHome, ListNotificationAppPage.TitlePage));
            stackLayout1.Children.Add(GetTargetIdiomPhoneHomeButton(delegateHomePage, typeof(AboutPage), Utility.GetColorCorrectionFactor(backgroundColor, 0.7f), textColor, AboutPage.IconNameHome, AboutPage.TitlePage));

            // Installs the finished vertical stack as the page content; the four tiles fill and
            // expand, so they share the screen height.
            createLayout(stackLayout1);
        }

        protected virtual HomeButtonView GetTargetIdiomPhoneHomeButton(IHomePage delegateHomePage, Type targetType, Color backgroundColor, Color textColor, string iconName, string text)
        {
            // Phone tiles use the List screen type and fill their share of the stack instead of a
            // fixed size.
            return new HomeButtonView(delegateHomePage, HomeButtonView.TypeScreen.List)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Icon = iconName,
                Text = text,
                TextColor = textColor,
                Color = backgroundColor,
                TargetType = targetType
            };
        }

        protected virtual async void TargetIdiomTablet(IHomePage delegateHomePage)
        {
            Color backgroundColor = CustomizationApp.GetCustomization().HomeBackgroundColor;
            Color textColor = CustomizationApp.GetCustomization().HomeTextColor;
            Type typeListCoursesPage = Functionality.ValidateFunctionality(TypeFunctionality.DetailCourse) ? typeof(ListCoursesPage) : typeof(ListCoursesAllPage);

            // This row sits at the bottom of its space (EndAndExpand) and the second row at the
            // top (StartAndExpand), so the two rows meet in the middle as a 2-by-2 grid.
            StackLayout stackLayout1 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };

            stackLayout1.Children.Add(GetTargetIdiomTabletHomeButton(delegateHomePage, typeListCoursesPage, Utility.GetColorCorrectionFactor(backgroundColor, 1), textColor, ListCoursesPage.IconNameHome, ListCoursesPage.TitlePage));
            // The same server lookup as on phone decides whether this tile opens
            // ListCategoryLibraryPage or ListLibraryPage.
            stackLayout1.Children.Add(GetTargetIdiomTabletHomeButton(delegateHomePage, await GetTypeLibrary(), Utility.GetColorCorrectionFactor(backgroundColor, 0.9f), textColor, ListLibraryPage.IconNameHome, ListLibraryPage.TitlePage));

            StackLayout stackLayout2 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };

            stackLayout2.Children.Add(GetTargetIdiomTabletHomeButton(delegateHomePage, typeof(ListNotificationAppPage), Utility.GetColorCorrectionFactor(backgroundColor, 0.8f), textColor, ListNotificationAppPage.IconNameHome, ListNotificationAppPage.TitlePage));
            stackLayout2.Children.Add(GetTargetIdiomTabletHomeButton(delegateHomePage, typeof(AboutPage), Utility.GetColorCorrectionFactor(backgroundColor, 0.7f), textColor, AboutPage.IconNameHome, AboutPage.TitlePage));

            // Outer column stacks, from top to bottom, the welcome label, the tile grid and the
            // logo.
            StackLayout stackLayout3 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };

            stackLayout3.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Skin.FontNameDefault,

                FontSize = 18,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Center,
                Text = Resource.AppResource.Welcome
            });

            stackLayout3.Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Utility.GetColorCorrectionFactor(backgroundColor, 0.1f),
                Spacing = 0,

                Children = { stackLayout1, stackLayout2 }
            });

            stackLayout3.Children.Add(new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Source = "logo.png"
            });

            // As on phone, content only appears here, after the awaited library lookup has
            // completed.
            createLayout(stackLayout3);
        }

        protected virtual HomeButtonView GetTargetIdiomTabletHomeButton(IHomePage delegateHomePage, Type targetType, Color backgroundColor, Color textColor, string iconName, string text)
        {
            // Tablet tiles are fixed 140 by 140 squares using the Square screen type, so each row
            // of two is 280 wide.
            return new HomeButtonView(delegateHomePage, HomeButtonView.TypeScreen.Square)
            {
                HeightRequest = 140,
                WidthRequest = 140,
                Icon = iconName,
                Text = text,
                TextColor = textColor,
                Color = backgroundColor,
                TargetType = targetType
            };
        }

        protected virtual HomeNewButtonView GetHomeNewButton(IHomePage delegateHomePage, Type targetType, Color color, Color textColor, string iconName, string text)
        {
            // The background color goes to the constructor here rather than to a Color property as
            // in the other two tile builders.
            return new HomeNewButtonView(delegateHomePage, color)
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HeightRequest = 140,
                WidthRequest = 140,
                Icon = iconName,
                Text = text,
                TextColor = textColor,
                TargetType = targetType
            };
        }

        protected virtual async void GetHomeNewLayout(IHomePage delegateHomePage, int heightThumbnailPlayerView)
        {
            Color backgroundColor = CustomizationApp.GetCustomization().HomeBackgroundColor;
            Color textColor = CustomizationApp.GetCustomization().HomeTextColor;
            Type typeListCoursesPage = Functionality.ValidateFunctionality(TypeFunctionality.DetailCourse) ? typeof(ListCoursesPage) : typeof(ListCoursesAllPage);

            StackLayout stackLayout1 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };

            // Same two-row arrangement as the tablet layout, built with the new-style tiles.
            stackLayout1.Children.Add(GetHomeNewButton(delegateHomePage, typeListCoursesPage, Utility.GetColorCorrectionFactor(backgroundColor, 1), textColor, ListCoursesPage.IconNameHome, ListCoursesPage.TitlePage));
            stackLayout1.Children.Add(GetHomeNewButton(delegateHomePage, await GetTypeLibrary(), Utility.GetColorCorrectionFactor(backgroundColor, 0.9f), textColor, ListLibraryPage.IconNameHome, ListLibraryPage.TitlePage));

            StackLayout stackLayout2 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };

            stackLayout2.Children.Add(GetHomeNewButton(delegateHomePage, typeof(ListNotificationAppPage), Utility.GetColorCorrectionFactor(backgroundColor, 0.8f), textColor, ListNotificationAppPage.IconNameHome, ListNotificationAppPage.TitlePage));
            stackLayout2.Children.Add(GetHomeNewButton(delegateHomePage, typeof(AboutPage), Utility.GetColorCorrectionFactor(backgroundColor, 0.7f), textColor, AboutPage.IconNameHome, AboutPage.TitlePage));

            // The tile grid is wrapped in a scroll view so the rows stay reachable when the page
            // is shorter than the grid plus its 10-unit top and bottom padding.
            var scrollView = new ScrollView
            {
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    Children =
                    {
                        new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Orientation = StackOrientation.Vertical,
                            Padding = new Thickness(0, 10, 0, 10),
                            Spacing = 0,
                            Children = { stackLayout1, stackLayout2 }
                        }
                    }
                }
            };

            var relativeLayout = new RelativeLayout();
            // The scroll view is pinned at 0,0 and sized to the parent's full width and height,
            // with the constraints re-evaluated whenever the parent resizes.
            relativeLayout.Children.Add(scrollView, Constraint.Constant(0), Constraint.Constant(0),
                                                     Constraint.RelativeToParent((parent) => { return parent.Width; }),
                                                     Constraint.RelativeToParent((parent) => { return parent.Height; }));

            createLayout(relativeLayout);
        }

        /// <summary>
        /// Decides which page the library tile opens: ListCategoryLibraryPage when the server
        /// reports a category page, otherwise ListLibraryPage.
        /// </summary>
        protected async Task<Type> GetTypeLibrary()
        {
            try
            {
                // The loading flag covers the whole server round trip.
                IsLoading = true;
                return await GetTaskLibraryCategoryPage() ? typeof(ListCategoryLibraryPage) : typeof(ListLibraryPage);
            }
            catch
            {
                // Any failure during the lookup, including one raised inside the background task,
                // falls back to the plain library list, so the home layout is still built.
                return typeof(ListLibraryPage);
            }
            finally
            {
                // Runs on success and on the fallback path, so the loading flag is always cleared.
                IsLoading = false;
            }
        }

        protected async Task<bool> GetTaskLibraryCategoryPage()
        {
            // The API call runs on a thread-pool task so the blocking request stays off the UI
            // thread; an exception thrown inside it is rethrown at this await and reaches the
            // catch in GetTypeLibrary.
            return await Task.Factory.StartNew(() =>
            {
                // A new API client is created for each call, bound to the server address read from
                // DataServer at that moment.
                ApiDocumentsLibrary apiDocumentsLibrary = new ApiDocumentsLibrary(new DataServer().GetServer());
                // The authentication ticket is read when the task runs, not when the page is
                // constructed.
                return apiDocumentsLibrary.LibraryCategoryPage(new DataAuthentication().GetAuthentication().Ticket);
            });
        }

        /// <summary>
        /// Contract the host supplies to every tile; it opens a page by type, optionally with a
        /// parameter string.
        /// </summary>
        public interface IHomePage
        {
            void OpenPage(Type TargetType);
            void OpenPage(Type TargetType, string parameters);
        }
    }
}
