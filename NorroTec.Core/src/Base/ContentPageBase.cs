/*
 * Base page that stacks an optional background, the page's own view and a dimmed overlay in one
 * AbsoluteLayout, and shows a loading overlay while IsLoading is true. Subclasses call
 * SetBackground and then createLayout with their content. AddView and RemoveView place and remove
 * the overlay, and taps on it go to the ILayBackground given to AddView. The loading label is
 * static, so worker code such as CallServer can change its text through LoadingText while an
 * overlay is up. The page also loads the Server record through DataServer, validates a PIN and
 * forwards tracking calls.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using NorroTec.Core;
using NorroTec.Core.Helpers;
using NorroTec.Core.Resource;
using System;
using NorroTec.Core.Model;
using NorroTec.Core.Enum;
using System.Threading.Tasks;
using System.Linq;
using static NorroTec.Core.Helpers.WebServer;
using NorroTec.Core.Data;

namespace NorroTec.Core.Base
{
    public abstract class ContentPageBase : ContentPage
    {
        /// <summary>
        /// Implemented by whoever opens an overlay with AddView, to react to taps on its dimmed
        /// area.
        /// </summary>
        public interface ILayBackground
        {
            void OnLayBackgroundClick();
        }

        public ContentPageBase CurrentPage { get; set; }

        private ILayBackground delegateLayBackground;

        private StackLayout layBackgound;
        private AbsoluteLayout layMaster;
        /// <summary>
        /// Static and shared by every page: it points at the label of the loading overlay currently
        /// shown, or is null once RemoveView runs.
        /// </summary>
        static Label loadingText;

        private RelativeLayout _background;
        public static WebServer ws;
        protected Model.Server server;
              
        public ContentPageBase()
        {
            this.CurrentPage = this;  
        }

        public virtual bool AllowUseSafeArea()
        {
            return true;
        }

        /// <summary>
        /// Takes effect only if called before createLayout, which adds _background to the page.
        /// Accepts a Color, an image source string, an Image or a ready RelativeLayout. Images are
        /// stretched to the parent's size with AspectFill. Any other type leaves the previous
        /// background unchanged.
        /// </summary>
        public virtual void SetBackground(Object background)
        {
            if(background is Color)
            {
                Color bg = (Color)background;
                this._background = new RelativeLayout
                {
                    BackgroundColor = bg
                };
            } else if (background is string){
                this._background = new RelativeLayout();
                this._background.Children.Add(
                    new Image { 
                        HorizontalOptions = LayoutOptions.FillAndExpand,                                                                
                        VerticalOptions = LayoutOptions.FillAndExpand,                                
                        Aspect = Aspect.AspectFill,
                        Source = background as String
                    },
                    Constraint.Constant(0), 
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; })
                );
            }else if (background is Image)
            {
                this._background = new RelativeLayout();   
                this._background.Children.Add(
                    background as Image,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; })
                );
            }else if (background is RelativeLayout)
            {
                this._background = background as RelativeLayout;
            }
                
        }

        #region Properties
        public bool BackHome { get; set; }
        private bool _IsLoading;
        /// <summary>
        /// Setting true adds the loading overlay only when no overlay is present. Setting false
        /// removes whatever overlay is present, including one added by AddView. The loading overlay
        /// has no tap delegate.
        /// </summary>
        public bool IsLoading
        {
            get { return _IsLoading; }
            set
            {
                _IsLoading = value;
                if (_IsLoading && layBackgound == null)
                    this.AddView(this.GetLoadingView(), null);
                else if (!_IsLoading && layBackgound != null)
                    this.RemoveView();
            }
        }
        /// <summary>
        /// Dispatches to the main thread so it can be set from worker threads running Execute; it
        /// does nothing when no loading overlay is showing and swallows any failure.
        /// </summary>
        public static string LoadingText { set { try {  if(loadingText != null)  Device.BeginInvokeOnMainThread(() => { try { loadingText.Text = value; } catch { } }); } catch { } } }

        #endregion        

        /// <summary>
        /// Builds the page root: the background, if any, at the bottom, then view, both sized to
        /// the full page with proportional bounds (0,0,1,1). layMaster must exist before AddView or
        /// IsLoading can show anything.
        /// </summary>
        protected void createLayout(Xamarin.Forms.View view)
        {
            AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(view, new Rectangle(0, 0, 1, 1));
            view.BackgroundColor = Color.Transparent;

            //Create layout
            layMaster = new AbsoluteLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            if(this._background != null)
            {
                AbsoluteLayout.SetLayoutFlags(this._background, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(this._background, new Rectangle(0f, 0f, 1f, 1f));
                layMaster.Children.Add(this._background);
            }

            layMaster.Children.Add(view);
            base.Content = layMaster;
        } 

        /// <summary>
        /// Puts view inside a full-page, half-transparent black StackLayout above the content,
        /// replacing any overlay already shown; does nothing until createLayout has run.
        /// </summary>
        protected void AddView(Xamarin.Forms.View view, ILayBackground delegateLayBackground)
        {
            if (layMaster != null)
            {
                if (layBackgound != null)
                    this.RemoveView();
                //Create content 
                this.layBackgound = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(15),
                    Children =
                    {
                        view
                    },
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            Command = new Command(() => this.onLayBackgoundTapGesture())
                        }
                    }
                };
                AbsoluteLayout.SetLayoutFlags(layBackgound, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(layBackgound, new Rectangle(0, 0, 1, 1));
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
                    if (layMaster.Children.IndexOf(layBackgound) != -1)
                        layMaster.Children.Remove(layBackgound);
                    layBackgound = null;

                    // Clearing the static label stops later LoadingText updates from writing to a
                    // label that is no longer shown.
                    loadingText = null;
                }

                delegateLayBackground = null;
            }

        }

        /// <summary>
        /// Assigns the static loadingText so LoadingText can reach this label; its text starts as
        /// the Wait resource.
        /// </summary>
        private Frame GetLoadingView()
        {
            var content = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Color = Color.White,
                IsEnabled = true,
                IsRunning = true,
                IsVisible = true
            };

            loadingText = new Label()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = AppResource.Wait
            };

            return new Frame
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Padding = new Thickness(15, 5),
                    Children =
                    {
                        content,
                        loadingText
                    }
                }
            };
        }

        protected void onLayBackgoundTapGesture()
        {
            if (delegateLayBackground != null)
            {
                delegateLayBackground.OnLayBackgroundClick();
            }
        }

        /// <summary>
        /// Runs the DataServer lookup on a background task so the UI thread is not blocked;
        /// getServer is the blocking variant.
        /// </summary>
        protected async Task<NorroTec.Core.Model.Server> getServerAsync()
        {

            return await Task.Factory.StartNew(() =>
            {

                var data = new DataServer();
                return data.GetServer();

            });


        }

        public NorroTec.Core.Model.Server getServer()
        {
                var data = new DataServer();
                return data.GetServer();

        }

        #region Methods -> Tracking

        public void TrackAppPage(string functionality, object objectId = null, string objectTypeName = null, bool loginAccess = false, bool searchCurrentLocation = false)
        {
            TrackingApp.SendTracking(functionality, objectId, objectTypeName, loginAccess, searchCurrentLocation);
        }

        #endregion

        /// <summary>
        /// Only a valid PIN updates the server field, which is written from the background task.
        /// </summary>
        protected async Task<bool> ValidatePIN(string pin)
        {
            return await Task.Factory.StartNew(() =>
            {
                var data = new DataServer();
                var ok = data.ValidatePIN(pin);
                if (ok)
                    server = data.GetServer();
                return ok;
            });
        }
    }
}
