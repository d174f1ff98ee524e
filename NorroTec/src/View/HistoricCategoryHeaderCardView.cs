using NorroTec.Core.Base;
using Xamarin.Forms;

namespace NorroTec.View
{
    /// <summary>
    /// Group header of the historic list: the category name.
    /// </summary>
    public class HistoricCategoryHeaderCardView : ContentView
    {
        /// <summary>
        /// The label is only written when the name changes; its empty start matches the "" default.
        /// </summary>
        public static readonly BindableProperty CategoryNameProperty = BindableProperty.Create(nameof(CategoryName), typeof(string), typeof(HistoricCategoryHeaderCardView), "",
            propertyChanged: (b, o, n) => ((HistoricCategoryHeaderCardView)b).lblCategoryName.Text = (string)n);

        public string CategoryName
        {
            get => (string)GetValue(CategoryNameProperty);
            set => SetValue(CategoryNameProperty, value);
        }

        private readonly Label lblCategoryName;

        public HistoricCategoryHeaderCardView()
        {
            lblCategoryName = new Label
            {
                TextColor = Skin.labelBlackColor,
                FontSize = Skin.FontSizeMedium,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            Content = new StackLayout
            {
                Padding = new Thickness(10, 5),
                Children = { lblCategoryName }
            };
        }
    }
}
