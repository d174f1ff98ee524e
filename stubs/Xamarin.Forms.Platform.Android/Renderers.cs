// Stand-in for the renderer base classes and legacy renderers of Xamarin.Forms.Platform.Android.
using System;
using System.ComponentModel;
using System.Linq;
using AColor = Android.Graphics.Color;
using Context = Android.Content.Context;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) =>
            new AColor((byte)(255 * self.R), (byte)(255 * self.G), (byte)(255 * self.B), (byte)(255 * self.A));
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement NewElement { get; private set; }
        public TElement OldElement { get; private set; }
    }

    /// <summary>What the text screen knows of a renderer: the element it draws and its native view.</summary>
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use VisualElementRenderer(Context) instead.")]
        protected VisualElementRenderer() : this(Forms.Context)
        {
        }

        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            TElement old = Element;
            if (old != null) old.PropertyChanged -= OnPropertyChanged;
            Element = element;
            if (element != null) element.PropertyChanged += OnPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, e);

        /// <summary>
        /// Empty in this stub; the Xamarin.Forms base class reacts here to properties such as
        /// IsEnabled.
        /// </summary>
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
        protected ViewRenderer()
        {
        }

        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) RemoveView(Control);
            Control = control;
            if (control != null) AddView(control);
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        [Obsolete] public ButtonRenderer() { }
        public ButtonRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null) SetNativeControl(new global::Android.Widget.Button(Context));
            // Only the text reaches the native button; the Xamarin.Forms renderer also applies
            // colors, font and image and turns native clicks into SendClicked.
            Control.Text = e.NewElement.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null && e.PropertyName == Button.TextProperty.PropertyName) Control.Text = Element.Text;
        }
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        [Obsolete] public LabelRenderer() { }
        public LabelRenderer(Context context) : base(context) { }

        /// <summary>
        /// Formatted text becomes its spans' texts joined with no styling, whereas the
        /// Xamarin.Forms renderer builds a styled span string.
        /// </summary>
        internal static string TextOf(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null) SetNativeControl(new global::Android.Widget.TextView(Context));
            Control.Text = TextOf(e.NewElement);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null && (e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FormattedTextProperty.PropertyName))
                Control.Text = TextOf(Element);
        }
    }

    public class ImageRenderer : ViewRenderer<Image, global::Android.Widget.ImageView>
    {
        [Obsolete] public ImageRenderer() { }
        public ImageRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);
            // The image source is never loaded into the native view, unlike with the Xamarin.Forms
            // renderer.
            if (e.NewElement != null && Control == null) SetNativeControl(new global::Android.Widget.ImageView(Context));
        }
    }

    public class ProgressBarRenderer : ViewRenderer<ProgressBar, global::Android.Widget.ProgressBar>
    {
        [Obsolete] public ProgressBarRenderer() { }
        public ProgressBarRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<ProgressBar> e)
        {
            base.OnElementChanged(e);
            // Progress is never copied to the native bar, unlike with the Xamarin.Forms renderer.
            if (e.NewElement != null && Control == null) SetNativeControl(new global::Android.Widget.ProgressBar(Context));
        }
    }

    /// <summary>
    /// Draws nothing: the Xamarin.Forms renderer paints the box's color.
    /// </summary>
    public class BoxRenderer : VisualElementRenderer<BoxView>
    {
        [Obsolete] public BoxRenderer() { }
        public BoxRenderer(Context context) : base(context) { }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public const string AssetBaseUrl = "file:///android_asset/";

        [Obsolete] public WebViewRenderer() { }
        public WebViewRenderer(Context context) : base(context) { }

        /// <summary>
        /// Only reload requests are wired; the Xamarin.Forms renderer also answers eval, back and
        /// forward requests and raises navigation events.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement is IWebViewController old) old.ReloadRequested -= OnReloadRequested;
            if (e.NewElement == null) return;
            if (Control == null) SetNativeControl(new global::Android.Webkit.WebView(Context));
            ((IWebViewController)e.NewElement).ReloadRequested += OnReloadRequested;
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName) Load();
        }

        void OnReloadRequested(object sender, EventArgs e) => Control?.Reload();

        void Load()
        {
            if (Control == null) return;
            if (Element.Source is UrlWebViewSource url && !string.IsNullOrEmpty(url.Url))
                Control.LoadUrl(url.Url);
            else if (Element.Source is HtmlWebViewSource html)
                Control.LoadDataWithBaseURL(html.BaseUrl ?? AssetBaseUrl, html.Html, "text/html", "UTF-8", null);
        }
    }

    public class DatePickerRenderer : ViewRenderer<DatePicker, global::Android.Widget.EditText>
    {
        [Obsolete] public DatePickerRenderer() { }
        public DatePickerRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            // No date dialog opens on a touch here, as it does with the Xamarin.Forms renderer.
            if (Control == null) SetNativeControl(new global::Android.Widget.EditText(Context));
            Control.Text = e.NewElement.Date.ToString(e.NewElement.Format);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null && (e.PropertyName == DatePicker.DateProperty.PropertyName || e.PropertyName == DatePicker.FormatProperty.PropertyName))
                Control.Text = Element.Date.ToString(Element.Format);
        }
    }

    public class PickerRenderer : ViewRenderer<Picker, global::Android.Widget.EditText>
    {
        [Obsolete] public PickerRenderer() { }
        public PickerRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            // Shows the selected item (empty when none) but opens no choice dialog on a touch,
            // unlike the Xamarin.Forms renderer.
            if (Control == null) SetNativeControl(new global::Android.Widget.EditText(Context));
            Control.Text = Selected(e.NewElement);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null && e.PropertyName == Picker.SelectedIndexProperty.PropertyName)
                Control.Text = Selected(Element);
        }

        static string Selected(Picker picker) =>
            picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
    }
}
