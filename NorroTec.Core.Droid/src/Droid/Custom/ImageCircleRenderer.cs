/*
 * Draws an image clipped to a circle, with a circular outline in the element's BorderColor.
 * OnElementChanged switches old devices to software drawing. DrawChild clips the canvas, lets the
 * base renderer draw, then strokes the border on top.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using NorroTec.Core.Custom;
using NorroTec.Core.Droid.Custom;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ImageCircle), typeof(ImageCircleRenderer))]
namespace NorroTec.Core.Droid.Custom
{
    public class ImageCircleRenderer : ImageRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Image> e) 
        { 
            base.OnElementChanged(e); 
            if (e.OldElement == null) 
            { 
                // Path clipping needs software rendering below API 18, so on those devices the
                // layer type is switched when the renderer first attaches.
                if ((int)global::Android.OS.Build.VERSION.SdkInt < 18) 
                { 
                    SetLayerType(Android.Views.LayerType.Software, null); 
                } 
            } 
        } 

        protected override bool DrawChild(Canvas canvas, Android.Views.View child, long drawingTime)
        {
            try
            {
                // With integer math, a 200 by 150 view gives radius 75, then 5 less for half the
                // 10-pixel inset, so 70, centered at (100, 75).
                var radius = Java.Lang.Math.Min(this.Width, this.Height) / 2;
                var strokeWidth = 10;
                radius -= strokeWidth / 2;

                Path path = new Path();
                path.AddCircle(Width / 2, Height / 2, radius, Path.Direction.Ccw);

                // Saving and restoring confines the clip to the child drawing, so the border drawn
                // afterwards is not clipped.
                canvas.Save();
                canvas.ClipPath(path);

                bool result = base.DrawChild(canvas, child, drawingTime);

                canvas.Restore();

                path = new Path();
                path.AddCircle(Width / 2, Height / 2, radius, Path.Direction.Ccw);

                Paint paint = new Paint();
                paint.AntiAlias = true;
                paint.StrokeWidth = 5;
                paint.SetStyle(Paint.Style.Stroke);
                paint.Color = ((ImageCircle)Element).BorderColor.ToAndroid();

                canvas.DrawPath(path, paint);
                paint.Dispose();
                path.Dispose();

                return result;
            }
            catch (System.Exception)
            {
            }

            return base.DrawChild(canvas, child, drawingTime);
        }
    }
}
