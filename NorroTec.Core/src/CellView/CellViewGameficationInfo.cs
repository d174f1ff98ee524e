/*
 * Builds its content lazily from the type of the bound item whenever the binding context changes.
 * A GameficationObject gets an object view, a badge or award group gets a carousel inside a
 * vertical stack, and an ItemInformation gets a bold centred label bound to Description. Any other
 * type leaves the previous View in place. The carousel field always points at the most recently
 * built carousel, which lets OnAppearing find it in the stack and replace it with a fresh one fed
 * from the group's Data.
 */
using System;
using System.Collections.Generic;
using CarouselView.FormsPlugin.Abstractions;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using Xamarin.Forms;
namespace NorroTec.Core.CellView
{
    public class CellViewGameficationInfo : ViewCell
    {
        private CarouselViewControl carousel;
        /// <summary>
        /// Set only in the else branches of OnAppearing and never cleared. On iOS the first
        /// appearance just sets it, and every later one rebuilds the carousel.
        /// </summary>
        private bool isLoad = false;

        public CellViewGameficationInfo() { }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is GameficationObject)
            {
                // The new view gets no explicit context; it inherits the cell's BindingContext
                // once it becomes the cell's View.
                this.View = new NorroTec.Core.View.GameficationObjectView();
			}
			else if (BindingContext is GameficationInfoGroup<GameficationBadge>)
			{
                var group = BindingContext as GameficationInfoGroup<GameficationBadge>;
				// Data is handed over as a plain ItemsSource, not bound, so a different list
				// assigned to Data later is only seen when the carousel is rebuilt.
				View = GetLayoutCarouselView<GameficationBadge>(group.Data, typeof(NorroTec.Core.View.GameficationBadgeView));
			}
			else if (BindingContext is GameficationInfoGroup<GameficationAward>)
			{
                var group = BindingContext as GameficationInfoGroup<GameficationAward>;
				View = GetLayoutCarouselView<GameficationAward>(group.Data, typeof(NorroTec.Core.View.GameficationAwardView));
			}
			else if(BindingContext is ItemInformation)
			{
				// Same look as CellViewGameficationInformation, built inline because this cell
				// chooses its view per item.
				View = new Label()
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(20, 5),
					HeightRequest = 80,
					FontSize = 16,
					TextColor = Xamarin.Forms.Color.Black,
					FontAttributes = FontAttributes.Bold,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
				}; View.SetBinding(Label.TextProperty, "Description");
			}
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                if (this.carousel != null && this.BindingContext is GameficationInfoGroup<GameficationBadge>)
                {
                    // Trace: on Android this is always true, so every appearance rebuilds. On iOS
                    // it is false the first time, which sets isLoad, and true afterwards. On any
                    // other platform it is always false, so nothing is ever rebuilt there.
                    if ((this.isLoad && Device.RuntimePlatform == Device.iOS) || Device.RuntimePlatform == Device.Android)
                    {
                        var layout = this.View as StackLayout;

                        // The Contains check makes sure the stored carousel is still a child of
                        // this cell's current stack before swapping it.
                        if (layout != null && this.View is StackLayout && layout.Children.Contains(this.carousel))
                        {
                            layout.Children.Remove(this.carousel);
                            var group = this.BindingContext as GameficationInfoGroup<GameficationBadge>;
                            // GetCarouselView overwrites the carousel field, so the next
                            // appearance finds and replaces this new carousel.
                            layout.Children.Add(this.GetCarouselView<GameficationBadge>(group.Data, typeof(View.GameficationBadgeView)));
                        }
                    }
                    else
                    {
                        this.isLoad = true;
                    }
                }
                else if (this.carousel != null && this.BindingContext is GameficationInfoGroup<GameficationAward>)
                {
                    if ((this.isLoad && Device.RuntimePlatform == Device.iOS) || Device.RuntimePlatform == Device.Android)
                    {
                        var layout = this.View as StackLayout;

                        if (layout != null && this.View is StackLayout && layout.Children.Contains(this.carousel))
                        {
                            layout.Children.Remove(this.carousel);
                            var group = this.BindingContext as GameficationInfoGroup<GameficationAward>;
                            layout.Children.Add(this.GetCarouselView<GameficationAward>(group.Data, typeof(View.GameficationAwardView)));
                        }
                    }
                    else
                    {
                        this.isLoad = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The vertical stack wrapper exists so OnAppearing can remove and re-add the carousel as a
        /// child.
        /// </summary>
        private Xamarin.Forms.View GetLayoutCarouselView<T>(IList<T> list, Type type)
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
            };

            layout.Children.Add(this.GetCarouselView<T>(list, type));
            return layout;
        }

        /// <summary>
        /// The ItemsSource is set directly from the list, and the instance is kept in the carousel
        /// field for later swaps.
        /// </summary>
        private Xamarin.Forms.View GetCarouselView<T>(IList<T> list, Type type)
        {
            this.carousel = new CarouselViewControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 120,
                ItemsSource = list,
                ShowIndicators = true,
                Orientation = CarouselViewOrientation.Horizontal,               
                ItemTemplate = new DataTemplate(type)
            };

            return this.carousel;
        }
    }
}
