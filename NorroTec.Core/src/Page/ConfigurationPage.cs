/*
 * Builds a settings page with a push notification switch and a Save button. Static properties give
 * the page title and icon file names without needing an instance. GetInstance returns either this
 * class or a custom registration from the instance controller. The Save handler turns on the
 * loading indicator, shows a success alert and clears the indicator in finally. Only an
 * ExceptionBase failure also turns the switch off.
 */
using System;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
    public class ConfigurationPage : ContentPageBase
    {

        /// <summary>
        /// Static, so the title can be read without creating the page; PreInit also uses it for
        /// Title.
        /// </summary>
        public static String TitlePage
        {
            get
            {
                return Resource.AppResource.Configuration;
            }
        }

        public static String IconNamePage
        {
            get
            {
                // Hands both the light and dark icon names to Utility.GetResourceNavigationBar,
                // which returns the name used for the navigation bar.
                return Utility.GetResourceNavigationBar("ic_configuration_light.png", "ic_configuration_dark.png");
            }
        }

        public static String IconNameMenu
        {
            get
            {
                // Always returns the light icon, with no light or dark choice unlike the other two
                // icon properties.
                return "ic_configuration_light.png";
            }
        }

        public static String IconNameHome
        {
            get
            {
                // Resolves the same light and dark pair through Utility.GetResourceHome for the
                // home screen.
                return Utility.GetResourceHome("ic_configuration_light.png", "ic_configuration_dark.png");
            }
        }

        private static readonly InstancesController<ConfigurationPage> ictrl = new InstancesController<ConfigurationPage>();

        /// <summary>
        /// Assigned while Initialize builds the layout. Only the save handler's ExceptionBase
        /// branch reads it back.
        /// </summary>
        private Switch swtPushNotification;
        /// <summary>
        /// Public, unlike the switch. Initialize creates it and wires its Clicked handler.
        /// </summary>
        public Button btnSave;

        /// <summary>
        /// Constructs this class unless the controller has a custom registration, in which case the
        /// controller supplies instance 0.
        /// </summary>
        public static ConfigurationPage GetInstance()
        {
            if (!ictrl.HasCustom())
            {
                return new ConfigurationPage();
            }

            return ictrl.GetInstance(0);
        }

        [IoCConstructor]
        protected ConfigurationPage()
        {
            PreInit();
            Initialize();

            TrackAppPage("ConfigurationPage");
        }

        public virtual void PreInit()
        {
            // Sets BackHome on the base page, then Title and Icon from the static properties
            // above.
            this.BackHome = true;
            this.Title = TitlePage;
            this.Icon = IconNamePage;
        }

        public virtual void Initialize()
        {

            // Two stacked labels form the text column beside the switch: a title at size 14 and a
            // gray description at size 12.
            StackLayout layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Spacing = 3,
                Children = {
                    new Label {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions=LayoutOptions.FillAndExpand,
                        FontSize=14,
                        TextColor=Skin.labelBlackColor,
                        Text=Resource.AppResource.PushNotificationActive,
                    },
                    new Label {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions=LayoutOptions.FillAndExpand,
                        FontSize=12,
                        TextColor=Skin.labelGrayColor,
                        Text=Resource.AppResource.PushNotificationActiveDescription,
                    },

                }
            };

            // Thickness(10, 20) puts 10 on the left and right and 20 on the top and bottom around
            // the text and switch row.
            StackLayout lay = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 20),
                Children = {
                    layout, // textos
                    (this.swtPushNotification =  new Switch {
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions=LayoutOptions.Center,
                    }),
                }
            };

            btnSave = new Button()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Text = Resource.AppResource.Save,
            };
            btnSave.Clicked += btnSave_Clicked;

            // The Save button sits below the switch row, inside its own stack padded 20 on the
            // left and right.
            createLayout(new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = {
                    lay,
                    new StackLayout(){
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                        Orientation = StackOrientation.Vertical,
                        Padding = new Thickness(20, 0),
                        Children = {
                            btnSave,
                        }
                    }
                }
            });
        }

        private async void btnSave_Clicked(object sender, EventArgs e)
        {

            try
            {
                // Set inside try so that the finally block clears it on every path.
                IsLoading = true;

                await DisplayAlert(Resource.AppResource.Success, Resource.AppResource.SaveMessage, Resource.AppResource.OK);
            }
            catch (ExceptionBase ex)
            {
                await DisplayAlert(Resource.AppResource.Connection, ex.Message, Resource.AppResource.OK);
                // Only this branch turns the switch off; web and other failures leave it as the
                // user set it.
                this.swtPushNotification.IsToggled = false;
            }
            catch (System.Net.WebException ex)
            {
                await DisplayAlert(Resource.AppResource.Connection, Resource.AppResource.ConnectionError, Resource.AppResource.OK);
            }
            catch (Exception ex)
            {
                await DisplayAlert(Resource.AppResource.Error, Resource.AppResource.ErrorGenericMessage, Resource.AppResource.OK);
            }
            finally
            {
                IsLoading = false;
            }
        }

    }
}
