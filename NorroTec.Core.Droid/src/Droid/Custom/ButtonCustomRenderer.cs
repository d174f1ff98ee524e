/*
 * Gives Xamarin.Forms ButtonCustom buttons on Android a drawable background picked from the
 * element's colorType, and leaves the native default when it is normal. The assembly attribute
 * registers the renderer, OnElementChanged reads the color once per element, and
 * GetResourceColorByType maps each color to a resource id.
 */
using NorroTec.Core.Custom;
using NorroTec.Core.Droid.Custom;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ButtonCustom), typeof(ButtonCustomRenderer))]
namespace NorroTec.Core.Droid.Custom
{
    public class ButtonCustomRenderer : ButtonRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            // Control is null until the native button exists, and the pattern match skips plain
            // Buttons. colorType is read only here, so this renderer does not apply a later change
            // to it.
            if (Control != null && e.NewElement is ButtonCustom customType)
            {

                // normal keeps the platform background, so it never reaches the mapping below.
                if(customType.colorType != ButtonCustom.typeColor.normal)
                {
                    Control.SetBackgroundResource(GetResourceColorByType(customType.colorType));
                }
            }
        }

        private int GetResourceColorByType(ButtonCustom.typeColor color)
        {
            switch (color)
            {
                case ButtonCustom.typeColor.black:
                    return Resource.Drawable.btn_black;
                case ButtonCustom.typeColor.blue:
                    return Resource.Drawable.btn_blue;
                case ButtonCustom.typeColor.gray:
                    return Resource.Drawable.btn_gray;
                case ButtonCustom.typeColor.green:
                    return Resource.Drawable.btn_green;
                case ButtonCustom.typeColor.purple:
                    return Resource.Drawable.btn_purple;
                case ButtonCustom.typeColor.red:
                    return Resource.Drawable.btn_red;
                case ButtonCustom.typeColor.yellow:
                    return Resource.Drawable.btn_yellow;
                case ButtonCustom.typeColor.transparent:
                    return (int)Android.Graphics.Color.Transparent;
                default:
                    return -1;
            }
        }
    }
}
