/*
 * Button and label subclasses add bindable or plain properties. ButtonCustom carries a colour
 * choice, Blue by default, and a two-way bindable Tag string whose default is an empty string.
 */
using Xamarin.Forms;

namespace NorroTec.Core.Custom
{
    public class ButtonCustom : Button
    {
        public ButtonCustom()
        {
        }

        protected typeColor _colorType = typeColor.Blue;

        public typeColor colorType
        {
            get { return this._colorType; }
            set { this._colorType = value; }
        }

        public string Tag
        {
            get { return (string)GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        public static BindableProperty TagProperty = BindableProperty.Create<ButtonCustom, string>(ctrl => ctrl.Tag, string.Empty, defaultBindingMode: BindingMode.TwoWay, propertyChanging: (bindable, oldValue, newValue) =>
        {
            (bindable as ButtonCustom).Tag = newValue;
        });

        /// <summary>
        /// Each lowercase member is an alias with the same number as its capitalised one. For
        /// example, blue and Blue are both 1, and normal equals None at -1.
        /// </summary>
        public enum typeColor
        {
            None = -1,
            Black = 0,
            Blue = 1,
            Gray = 2,
            Green = 3,
            Purple = 4,
            Red = 5,
            Yellow = 6,
            Transparent = 7,
            normal = None,
            black = Black,
            blue = Blue,
            gray = Gray,
            green = Green,
            purple = Purple,
            red = Red,
            yellow = Yellow,
            transparent = Transparent
        }

    }
}
