// Stand-in for Xamarin.Forms.ExportRendererAttribute (Xamarin.Forms.Platform.Android).
using System;

namespace Xamarin.Forms
{
    /// <summary>Names the renderer that the platform creates for an element type (first argument: element, second: renderer).</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}
