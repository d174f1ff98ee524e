/*
 * A navigation-bar bell that signals upcoming meeting alerts and opens their list. The constructor
 * runs Initialize and then LoadData, which fetches meeting counts on a worker thread. The bell is
 * shown only if the returned list is non-empty, and HasData is set when the total quantity is
 * positive. A change to HasData swaps Icon between the filled and empty bell and shows or hides
 * the red dot, and a change to Icon writes the glyph into lblIcon. A tap passes per-module flags
 * and day counts to ListMeetingAlertPage, navigating through the nearest ContentPageBase ancestor.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Font;
using NorroTec.Core.Model;
using NorroTec.Core.Page;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NorroTec.Core.View
{
    public class NavigationAlertButton : ContentView
    {
        protected static InstancesController<NavigationAlertButton> ictrl = new InstancesController<NavigationAlertButton>();

        static string AlertIconFilled => FontAwesome.FABell;
        static string AlertIconEmpty => FontAwesome.FABellO;

        /// <summary>
        /// The callback fires only when the value actually changes. Initialize reads the default
        /// empty bell directly into lblIcon, because the callback does not run for the default
        /// value.
        /// </summary>
        public static readonly BindableProperty IconProperty = BindableProperty.Create(
            propertyName: "Icon",
            returnType: typeof(string),
            declaringType: typeof(NavigationAlertButton),
            defaultValue: AlertIconEmpty,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (NavigationAlertButton)bindable;
                string icon = (string)newValue;

                control.lblIcon.Text = icon;
            });

        /// <summary>
        /// Setting this property sets Icon, whose own callback updates lblIcon. For example, false
        /// to true shows the filled bell and the red dot.
        /// </summary>
        public static readonly BindableProperty HasDataProperty = BindableProperty.Create(
            propertyName: "HasData",
            returnType: typeof(bool),
            declaringType: typeof(NavigationAlertButton),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (NavigationAlertButton)bindable;

                bool hasData = (bool)newValue;
                control.Icon = (bool)newValue ? AlertIconFilled : AlertIconEmpty;
                control.gridAlert.IsVisible = hasData;
            });


        protected FontAwesomeLabel lblIcon;
        protected FontAwesomeLabel lblAlertCircle;
        protected FontAwesomeLabel lblAlertBorder;
        protected Grid gridAlert;
        protected Grid grid;
        /// <summary>
        /// Null until LoadData succeeds. OpenList can only be reached after that, because the
        /// tappable grid stays hidden until then.
        /// </summary>
        List<MeetingCount> list;
        ContentPageBase parentPageBase;
        /// <summary>
        /// The ancestor lookup is done lazily on first use and then cached, since Parent is not set
        /// yet during construction.
        /// </summary>
        ContentPageBase ParentPageBase
        {
            get
            {
                if (parentPageBase == null)
                {
                    parentPageBase = GetParentPageBase();
                }

                return parentPageBase;
            }
        }

        public string Icon
        {
            get
            {
                return (string)GetValue(IconProperty);
            }

            set
            {
                SetValue(IconProperty, value);
            }
        }

        public bool HasData
        {
            get
            {
                return (bool)GetValue(HasDataProperty);
            }
            set
            {
                SetValue(HasDataProperty, value);
            }
        }

        public static NavigationAlertButton GetInstance()
        {
            if (!ictrl.HasCustom()) return new NavigationAlertButton();
            return ictrl.GetInstance();
        }

        [IoCConstructor]
        protected NavigationAlertButton()
        {
            Initialize();
            LoadData();
        }

        protected virtual void Initialize()
        {
            lblIcon = new FontAwesomeLabel
            {
                Margin = new Thickness(0, 8, 5, 8),
                FontSize = 28,
                Text = Icon,
                TextColor = CustomizationApp.GetCustomization().NavigationBarTextColor,
            };

            lblAlertCircle = new FontAwesomeLabel
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = FontAwesome.FACircle,
                TextColor = Color.Red,
                FontSize = 12,
            };

            // Added before the red circle, so it draws underneath. The larger circle in the bar's
            // background color shows as a ring around the dot.
            lblAlertBorder = new FontAwesomeLabel
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = FontAwesome.FACircle,
                TextColor = CustomizationApp.GetCustomization().NavigationBarBackgroundColor,
                FontSize = 18,
            };


            gridAlert = new Grid
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                IsVisible = HasData,
                Children =
                {
                    lblAlertBorder,
                    lblAlertCircle
                }
            };

            // Stays hidden until LoadData confirms there is at least one count entry.
            grid = new Grid
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                Children =
                {
                    lblIcon,
                    gridAlert
                }
            };

            var gesture = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            gesture.Tapped += async (sender, e) =>
            {
                this.Opacity = 0.5;
                await System.Threading.Tasks.Task.Delay(50);
                this.Opacity = 1;

                OpenList();
            };

            grid.GestureRecognizers.Add(gesture);

            this.Content = grid;
        }

        protected virtual async void LoadData()
        {
            try
            {
                list = await GetTaskMeetingCount();
                // Counts with quantities [2, 1] sum to 3, which gives a filled bell with a dot.
                // Counts [0, 0] show the bell empty, and an empty list hides the whole control.
                if (list.Count > 0)
                {
                    HasData = list.Sum(item => item.Quantity) > 0;
                    grid.IsVisible = true;
                }
                else
                {
                    grid.IsVisible = false;
                }
            }
            catch
            {
                Console.WriteLine("MeetingCount ERROR");
            }
        }

        protected virtual async void OpenList()
        {

            // Takes the first entry for each module name. When a module is absent, its tuple
            // becomes (false, 0).
            var itemStudent = list.Where(item => item.VisibleOnSystemModule == "StudentAlerts").FirstOrDefault();
            var itemInstructor = list.Where(item => item.VisibleOnSystemModule == "InstructorAlerts").FirstOrDefault();

            var valueStudent = (itemStudent != null, itemStudent?.DaysAhead ?? 0);
            var valueInstructor = (itemInstructor != null, itemInstructor?.DaysAhead ?? 0);

            await this.ParentPageBase.Navigation.PushAsync(ListMeetingAlertPage.GetInstance(valueStudent, valueInstructor));
        }

        /// <summary>
        /// Walks up the Parent chain to the nearest ContentPageBase. If there is no such ancestor,
        /// the walk reaches null and the next Parent access throws.
        /// </summary>
        ContentPageBase GetParentPageBase()
        {
            var element = this.Parent;
            while (!(element is ContentPageBase))
            {
                element = element.Parent;
            }
            return (ContentPageBase)element;
        }

        /// <summary>
        /// Server and authentication are both read inside the worker task, so LoadData needs no
        /// prior state.
        /// </summary>
        protected async Task<List<MeetingCount>> GetTaskMeetingCount()
        {
            return await Task<List<MeetingCount>>.Factory.StartNew(() =>
            {
                var data = new DataServer();
                var server = data.GetServer();

                var dataAuth = new DataAuthentication();
                var auth = dataAuth.GetAuthentication();

                var apiMeeting = new ApiMeeting(server);
                return apiMeeting.GetFutureMeetingsCount(auth.Ticket);
            });
        }
    }
}
