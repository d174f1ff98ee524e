// Stand-in for Mono.Android's Android.Views (View, ViewGroup, Window, IWindowManager, Display and their enums): plain views that
// hold their children; a view is attached to the window through Activity.SetContentView.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        Left = 3,
        Right = 5,
        Center = 17,
    }

    public enum LayerType
    {
        None = 0,
        Software = 1,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        ShowWhenLocked = 0x80000,
        TurnScreenOn = 0x200000,
        DismissKeyguard = 0x400000,
    }

    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3,
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
    }

    public class Display : Java.Lang.Object
    {
        // The screen stands upright unless a host turns it.
        public SurfaceOrientation Rotation { get; set; } = SurfaceOrientation.Rotation0;
    }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        // Nothing lays views out here: they have no size.
        public int Width { get; }
        public int Height { get; }

        public float ScaleY { get; set; } = 1f;

        public LayerType LayerType { get; private set; }

        public bool IsAttachedToWindow { get; private set; }

        public void SetLayerType(LayerType layerType, Paint paint) => LayerType = layerType;

        // There are no pixels: drawing requests and backgrounds have nothing to change.
        public void SetWillNotDraw(bool willNotDraw) { }

        public void Invalidate() { }

        public void GetDrawingRect(Rect outRect) => outRect.Set(0, 0, Width, Height);

        public virtual void SetBackgroundColor(Color color) { }

        public virtual void SetBackgroundResource(int resid) { }

        /// <summary>
        /// Draws nothing and does not reach the children in this stub, so DrawChild is called only
        /// by code that calls it itself; Android's draw also paints the background and dispatches
        /// to each child.
        /// </summary>
        public virtual void Draw(Canvas canvas) { }

        protected virtual void OnAttachedToWindow() { }

        protected virtual void OnDetachedFromWindow() { }

        internal virtual void DispatchAttachedToWindow()
        {
            if (IsAttachedToWindow)
                return;
            IsAttachedToWindow = true;
            OnAttachedToWindow();
        }

        internal virtual void DispatchDetachedFromWindow()
        {
            if (!IsAttachedToWindow)
                return;
            OnDetachedFromWindow();
            IsAttachedToWindow = false;
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        /// <summary>
        /// This stub does not check whether the child already has a parent, so one view can be
        /// added twice or to two groups; Android throws IllegalStateException in that case.
        /// </summary>
        public virtual void AddView(View child)
        {
            children.Add(child);
            if (IsAttachedToWindow)
                child.DispatchAttachedToWindow();
        }

        public virtual void RemoveView(View view)
        {
            if (children.Remove(view) && IsAttachedToWindow)
                view.DispatchDetachedFromWindow();
        }

        protected virtual bool DrawChild(Canvas canvas, View child, long drawingTime)
        {
            child.Draw(canvas);
            return false;
        }

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            foreach (var child in children.ToArray())
                child.DispatchAttachedToWindow();
        }

        internal override void DispatchDetachedFromWindow()
        {
            foreach (var child in children.ToArray())
                child.DispatchDetachedFromWindow();
            base.DispatchDetachedFromWindow();
        }
    }
}
