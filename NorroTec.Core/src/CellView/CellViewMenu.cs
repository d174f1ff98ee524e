using NorroTec.Core.Base;
using NorroTec.Core.View;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
	/// <summary>
	/// Side-menu row: icon, bold title whose colour comes from the bound item, and an unread-count
	/// badge at the right end.
	/// </summary>
	public class CellViewMenu : ViewCell
	{
		public CellViewMenu()
		{
			Height = 54;

			var image = new Image
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HeightRequest = 50,
				WidthRequest = 50,
				Aspect = Aspect.AspectFit
			};
			image.SetBinding(Image.SourceProperty, "IconSource");

			var label = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FontAttributes = FontAttributes.Bold,
				FontFamily = Skin.FontNameDefault,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 14
			};
			label.SetBinding(Label.TextProperty, "Title");
			label.SetBinding(Label.TextColorProperty, "TitleColor");

			// The badge starts with the text 0 until the binding supplies NotificationQuantity.
			var notificationQuantity = new Badge(20, 12)
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				BoxColor = Color.FromHex("#464646"),
				HeightRequest = 20,
				Text = "0"
			};

			// Visibility is bound separately from the count, so the item must keep
			// ShowNotificationQuantity in step with NotificationQuantity itself.
			notificationQuantity.SetBinding(VisualElement.IsVisibleProperty, "ShowNotificationQuantity");
			notificationQuantity.SetBinding(Badge.TextProperty, "NotificationQuantity");

			var layout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				Spacing = 8,
				Padding = new Thickness(5),
				Children = {
							image,
							label,
							notificationQuantity
							}
			};
			View = layout;
		}
	}
}
