/*
 * Adds chainable helpers for Xamarin.Forms styles: Clone starts a new style based on the original,
 * and Set adds a setter and returns the same style.
 */
using Xamarin.Forms;

namespace NorroTec.Core.Base
{
    public static class StyleExtensions
    {
        public static Style Clone(this Style _style)
        {
            return new Style(_style.TargetType) { BasedOn = _style };
        }

        public static Style Set(this Style _style, BindableProperty property, object value)
        {
            _style.Setters.Add(new Setter { Property = property, Value = value });
            return _style;
        }

    }
}
