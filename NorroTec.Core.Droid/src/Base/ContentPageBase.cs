/*
 * Hosts a page's content over an optional full-size background and can lay one dimmed overlay on
 * top, such as a loading spinner. A subclass calls SetBackground before createLayout. createLayout
 * stacks the background and the given view in one AbsoluteLayout, which becomes the page Content.
 * AddView and RemoveView add or drop the single overlay child of that layout, and IsLoading drives
 * both with the built-in spinner. The spinner label sits in a static field shared by all pages, so
 * LoadingText updates whichever spinner was built last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorroTec.Core.Data;
using NorroTec.Core.Helpers;
using NorroTec.Core.Helpers.Settings;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using Xamarin.Forms;

namespace NorroTec.Core.Base
{
    public abstract class ContentPageBase : ContentPage        
    {

        private ILayBackground delegateLayBackground;
        /// <summary>
        /// The overlay now shown, or null; IsLoading uses it to tell whether any overlay is up.
        /// </summary>
        private StackLayout layBackgound;
        /// <summary>
        /// Root layout built by createLayout; until it exists, AddView and RemoveView do nothing.
        /// </summary>
        private AbsoluteLayout layMaster;
        /// <summary>
        /// Label of the most recent spinner built by GetLoadingView on any page, since the field is
        /// static; RemoveView sets it back to null.
        /// </summary>
        static Xamarin.Forms.Label loadingText = null;

        private RelativeLayout _background;
        public static WebServer ws;
        protected Model.Server server;
        private bool _IsLoading = false;

        public ContentPageBase CurrentPage { get; set; }
        public ContentPageBase()
        {
            CurrentPage = this;
        }

        public virtual bool AllowUseSafeArea()
        {
            return true;
        }

        /// <summary>
        /// Accepts an image source string, an Image or a ready RelativeLayout; any other value,
        /// null included, keeps the previous background. A string or Image is wrapped in a
        /// RelativeLayout, with the child pinned at 0,0 and sized to the parent's width and height.
        /// Call this before createLayout, which is the only place the background is read.
        /// </summary>
        public virtual void SetBackground(object background)
        {
            if(background is string)
            {
                _background = new RelativeLayout();
                _background.Children.Add(
                    new Image {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Aspect = Aspect.AspectFill,
                        Source = (background as string)
                    },
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) =>{return parent.Width;}),
                    Constraint.RelativeToParent((parent) =>{return parent.Height;})
                );
            }
            else if(background is Image)
            {
                _background = new RelativeLayout();
                _background.Children.Add(
                    (background as Image),
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) =>{return parent.Width;})
                    ,Constraint.RelativeToParent((parent) =>{return parent.Height;})
                );
            }
            else if (background is RelativeLayout)
            {
                _background = background as RelativeLayout;
            }
        }

        public bool BackHome
        {
            get;
            set;
        }
        public bool IsLoading
        {
            get
            {
                return _IsLoading;
            }
            set
            {
                _IsLoading = value;
                // Setting true adds the spinner only when no overlay is up, so an overlay from
                // AddView stays in place. Setting false removes whatever overlay is shown, spinner
                // or not. The flag is stored even when the screen does not change, for example
                // before createLayout.
                if (_IsLoading && layBackgound == null)
                {
                    AddView(GetLoadingView(), null);
                }
                else if(!_IsLoading && layBackgound != null)
                {
                    RemoveView();
                }
            }
        }

        /// <summary>
        /// Adds the background first and the view second so the view draws above it. Proportional
        /// bounds (0,0,1,1) with AbsoluteLayoutFlags.All make each child fill the whole layout. The
        /// view is made transparent so the background shows through.
        /// </summary>
        protected void createLayout(View view)
        {

            AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(view, new Rectangle(0f, 0f, 1f, 1f));

            view.BackgroundColor = Color.Transparent;
            layMaster = new AbsoluteLayout();
            layMaster.HorizontalOptions = LayoutOptions.FillAndExpand;
            layMaster.VerticalOptions = LayoutOptions.FillAndExpand;

            if (_background != null)
            {
                AbsoluteLayout.SetLayoutFlags(_background, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(_background, new Rectangle(0f, 0f, 1f, 1f));
                layMaster.Children.Add(_background);
            }

            layMaster.Children.Add(view);
            Content = layMaster;
        }

        /// <summary>
        /// Posts the change to the main thread and applies it to the last spinner label built on
        /// any page. With no spinner up the value is dropped, and errors during the update are
        /// swallowed.
        /// </summary>
        public static string LoadingText
        {
            set
            {
                try
                {
                    if (loadingText != null)
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            try
                            {
                                loadingText.Text = value;
                            }
                            catch (Exception) { }
                        });
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Keeps one overlay at a time: any existing overlay is removed first. The view is then
        /// wrapped in a half-transparent black StackLayout that fills the layout, and it is added
        /// last so it sits above the content. Taps go to the given listener, which may be null.
        /// </summary>
        protected void AddView(View view, ILayBackground delegateLayBackground)
        {
            if (layMaster != null)
            {
                if (layBackgound != null)
                {
                    RemoveView();
                }

                layBackgound = new StackLayout
                {
                    Children =
                    {
                        view
                    },
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
                    Orientation = Xamarin.Forms.StackOrientation.Vertical,
                    Padding = 15,
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            Command = new Command(() => onLayBackgoundTapGesture())
                        }
                    }
                };

                AbsoluteLayout.SetLayoutFlags(layBackgound, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(layBackgound, new Rectangle(0f, 0f, 1f, 1f));

                this.delegateLayBackground = delegateLayBackground;
                layMaster.Children.Add(layBackgound);
            }
        }

        protected void RemoveView()
        {
            if (layMaster != null)
            {
                if (layBackgound != null)
                {
                    // The index check skips removing a child that is no longer in the layout; the
                    // fields are cleared either way.
                    if (layMaster.Children.IndexOf(layBackgound) != -1)
                    {
                        layMaster.Children.Remove(layBackgound);
                    }
                    layBackgound = null;
                    loadingText = null;
                }
                delegateLayBackground = null;
            }
        }

        /// <summary>
        /// Builds a white running indicator above a bold label that starts with the wait text,
        /// inside a half-transparent frame. As a side effect it stores the label in the static
        /// loadingText for LoadingText to change.
        /// </summary>
        private Frame GetLoadingView()
        {
            var activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Color = Color.White,
                IsEnabled = true,
                IsRunning = true,
                IsVisible = true
            };
            
            loadingText = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = AppResource.Wait
            };

            Frame aux = new Frame
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children = { activityIndicator, loadingText },
                    Padding = new Thickness(15, 5),
                }
            };

            return aux;
        }

        protected void onLayBackgoundTapGesture()
        {
            if(delegateLayBackground != null)
            {
                delegateLayBackground.OnLayBackgroundClick();
            }
        }

        public interface ILayBackground
        {
            void OnLayBackgroundClick();
        }

        /// <summary>
        /// Runs the blocking DataServer lookup on a thread-pool task so callers can await it;
        /// getServer does the same lookup synchronously.
        /// </summary>
        protected async Task<Model.Server> getServerAsync()
        {
            return await Task.Factory.StartNew(() =>
            {
                DataServer dtServer = new DataServer();
                return dtServer.GetServer();
            });
        }

        public Model.Server getServer()
        {
            DataServer dtServer = new DataServer();
            return dtServer.GetServer();
        }


        public void TrackAppPage(string functionality, object objectId = null, string objectTypeName = null, bool loginAccess = false, bool searchCurrentLocation = false)
        {
            TrackingApp.SendTracking(functionality, objectId, objectTypeName, loginAccess, searchCurrentLocation);
        }

        /// <summary>
        /// Checks the PIN on a background task. On success it also refreshes the protected server
        /// field from the same DataServer; a failed check leaves server unchanged.
        /// </summary>
        protected async Task<bool> ValidatePIN(string pin)
        {
            return await Task.Factory.StartNew(() =>
            {
                DataServer dtServer = new DataServer();
                bool result = dtServer.ValidatePIN(pin);
                if (result)
                {
                    server = dtServer.GetServer();
                }

                return result;
            });
        }
    }
}
