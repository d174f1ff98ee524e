// Stand-in for Mono.Android's Android.Views (View, ViewGroup, Window, IWindowManager, Display and their enums): plain views that
// hold their size, flags and children; a view is attached to the window through Activity.SetContentView.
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
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
    }

    public enum LayerType
    {
        None = 0,
        Software = 1,
        Hardware = 2,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400,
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

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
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

        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;

        public float ScaleY { get; set; } = 1f;

        public LayerType LayerType { get; private set; }

        public bool IsAttachedToWindow { get; private set; }

        // True from Invalidate until the next Draw.
        public bool IsDirty { get; private set; }

        Color? backgroundColor;
        int backgroundResource;
        bool willNotDraw;

        // Places the view (its parent's layout does this on Android).
        public void Layout(int l, int t, int r, int b)
        {
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
        }

        public void SetLayerType(LayerType layerType, Paint paint) => LayerType = layerType;

        public void SetWillNotDraw(bool willNotDraw) => this.willNotDraw = willNotDraw;

        public bool WillNotDraw() => willNotDraw;

        public void Invalidate() => IsDirty = true;

        public void GetDrawingRect(Rect outRect) => outRect.Set(0, 0, Width, Height);

        public virtual void SetBackgroundColor(Color color)
        {
            backgroundColor = color;
            backgroundResource = 0;
        }

        public virtual void SetBackgroundResource(int resid)
        {
            backgroundResource = resid;
            backgroundColor = null;
        }

        public virtual void Draw(Canvas canvas)
        {
            OnDraw(canvas);
            DispatchDraw(canvas);
            IsDirty = false;
        }

        protected virtual void OnDraw(Canvas canvas) { }

        protected virtual void DispatchDraw(Canvas canvas) { }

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

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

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

        protected override void DispatchDraw(Canvas canvas)
        {
            long drawingTime = Environment.TickCount64;
            foreach (var child in children.ToArray())
                DrawChild(canvas, child, drawingTime);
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
