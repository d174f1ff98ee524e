/*
 * Typed wrapper over BindableObject.GetValue. A stored value of another type throws
 * InvalidCastException.
 */
using Xamarin.Forms;

namespace NorroTec.Core.Extension
{
    public static class BindableObjectExtensions
    {
        public static T GetValue<T>(this BindableObject bindableObject, BindableProperty property)
        {
            return (T)bindableObject.GetValue(property);
        }
    }
}
