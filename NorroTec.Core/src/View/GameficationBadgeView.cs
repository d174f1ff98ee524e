/*
 * Shows one badge as a 110-unit row bound to its BindingContext. A grid layers a count badge over
 * a 75-unit tinted icon, followed by the badge name, a points badge and a conquest caption. Taps
 * on the icon and on the whole row both call OpenBadgeDetails. It acts only when the context is a
 * GameficationBadge with IsGrouped set: it briefly dims the view, then pushes a
 * ListGameficationBadgePage for that item onto the navigation stack of the enclosing
 * ContentPageBase that getParentPageBase finds.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Enum;
using NorroTec.Core.Extension;
using NorroTec.Core.Model;
using NorroTec.Core.Page;
using NorroTec.Core.Resource;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorroTec.Core.View
{
    public class GameficationBadgeView : ContentView
    {
        public GameficationBadgeView()
        {

            var imgIcon = new TintedImage()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(3),
                HeightRequest = 75,
                WidthRequest = 75
            };
            imgIcon.SetBinding(TintedImage.SourceProperty, "Image");
            imgIcon.SetBinding(TintedImage.TintColorProperty, "Tint");
            var imgIconTap = new TapGestureRecognizer();
            imgIconTap.Tapped += (sender, e) => { OpenBadgeDetails(); };
            imgIcon.GestureRecognizers.Add(imgIconTap);

            var badgeCount = new Badge(28, 10)
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 24,
                TextColor = Color.White,
                BoxColor = Color.FromHex("#b10000"),
            };
            // The count badge is visible only while IsGrouped is true, which is also the only case
            // in which a tap navigates, and it shows TotalBadges.
            badgeCount.SetBinding(Badge.IsVisibleProperty, "IsGrouped");
            badgeCount.SetBinding(Badge.TextProperty, "TotalBadges");

           
            var lb = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
            };
            lb.SetBinding(Label.TextProperty, "Name");
            lb.SetBinding(Label.TextColorProperty, "TintText");

            var badgePoints = new Badge(28, 12)
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 24,
                TextColor = Color.White
            };
            // The points badge's fill follows TintText, the same property that colors the name
            // label, so both use one color per item.
            badgePoints.SetBinding(Badge.BoxColorProperty, "TintText");
            badgePoints.SetBinding(Badge.TextProperty, "PointsDescription");

            var lbConquest = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                TextColor = Color.Green,
                FontSize = 10
            };
            lbConquest.SetBinding(Label.TextProperty, "ConquestDescription");  

            var stackData = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children = { lb, badgePoints, lbConquest }
            };

            // Both children sit in the grid's single default cell, so the count badge is drawn
            // over the icon, and its End/Start options pin it to the grid's top-right corner.
            var grid = new Grid()
            {
                HeightRequest = 80,
                WidthRequest = 80,
                Children = {
                    { imgIcon },
                    { badgeCount }
                },
            };

            var stack = new StackLayout()
            {
                HeightRequest = 110,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Padding = new Thickness(10, 5, 5, 5),
                Children = { grid, stackData },
            };
            var touch = new TapGestureRecognizer();
            touch.Tapped += (sender, e) => { OpenBadgeDetails(); };


            stack.GestureRecognizers.Add(touch);
            HeightRequest = 110;
            Content = stack;
        }
        /// <summary>
        /// It is async void because Tapped event handlers start it and cannot await it.
        /// </summary>
        private async void OpenBadgeDetails()
        {
            if (BindingContext is GameficationBadge)
            {
                var item = BindingContext as GameficationBadge;
                // Ungrouped badges do nothing on tap. For a grouped one, opacity drops to 0.5 for
                // about 50 ms as press feedback and is restored before the push starts.
                if (item.IsGrouped)
                {
                    Opacity = 0.5;
                    await Task.Delay(50);
                    Opacity = 1;

                    // The true argument asks for an animated push.
                    await getParentPageBase().Navigation.PushAsync(ListGameficationBadgePage.GetInstance(item), true);
                }
            }
        }
        /// <summary>
        /// Walks up Parent links until it reaches a ContentPageBase. If the view is not inside such
        /// a page, the chain ends in null and reading its Parent throws a NullReferenceException.
        /// </summary>
        private ContentPageBase getParentPageBase()
        {
            Xamarin.Forms.Element parent = Parent;
            while (!(parent is ContentPageBase))
            {
                parent = parent.Parent;
            }
            return (ContentPageBase)parent;
        }
    }
}
