/*
 * Declares a Xamarin.Forms view that carries web page settings as bindable properties: three
 * strings that default to empty, and two flags, FitPage off and UseWideViewPort on. Each setting
 * is a static BindableProperty paired with an instance wrapper that reads and writes the
 * BindableObject value store, and each binds two-way by default.
 */
using System;
using Xamarin.Forms;
using static NorroTec.Core.Custom.WebViewCustom;

public class HybridWebView : View
{
    /// <summary>
    /// A plain property with no BindableProperty behind it, so it takes no part in binding or
    /// change notification.
    /// </summary>
    public IWebViewCustom delegateWebViewCustom { get; set; }

    /// <summary>
    /// The generic Create overload takes the property name, Ticket, from the lambda. The change
    /// callback writes the new value back through the wrapper, storing the value that is already
    /// there.
    /// </summary>
    public static BindableProperty TicketProperty =
    BindableProperty.Create<HybridWebView, string>(ctrl => ctrl.Ticket, string.Empty, BindingMode.TwoWay
        , null, null, (bindable, oldValue, newValue) =>
        {
            var ctrl = (HybridWebView)bindable;
            ctrl.Ticket = newValue;
        }, null, null);


    //A ubiquitous Uri Property 
    public static BindableProperty UrlProperty =
    BindableProperty.Create<HybridWebView,string>(ctrl => ctrl.Url, string.Empty, BindingMode.TwoWay
        , null, null, (bindable, oldValue, newValue) =>
        {
            var ctrl = (HybridWebView)bindable;
            ctrl.Url = newValue;
        }, null, null);

    public static BindableProperty ServerProperty =
        BindableProperty.Create<HybridWebView, string>(ctrl => ctrl.Server, string.Empty, BindingMode.TwoWay
            , null, null, (bindable, oldValue, newValue) =>
            {
                var ctrl = (HybridWebView)bindable;
                ctrl.Server = newValue;
            }, null, null);

    public string Ticket
    {
        // The default is string.Empty, so an unset Ticket reads as empty rather than null.
        get { return (string)GetValue(TicketProperty); }
        set { SetValue(TicketProperty, value); }
    }

    public string Url
    {
        get { return (string)GetValue(UrlProperty); }
        set { SetValue(UrlProperty, value); }
    }

    public string Server
    {
        get { return (string)GetValue(ServerProperty); }
        set { SetValue(ServerProperty, value); }
    }

    public bool FitPage
    {
        get { return (bool)GetValue(FitPageProperty); }
        set { SetValue(FitPageProperty, value); }
    }
    /// <summary>
    /// This field is declared after its wrapper, but the getter only runs on instances, after
    /// static fields are initialized, so the order does not matter.
    /// </summary>
    public static BindableProperty FitPageProperty =
        BindableProperty.Create<HybridWebView, bool>(ctrl => ctrl.FitPage, false, BindingMode.TwoWay
            , null, null, (bindable, oldValue, newValue) =>
            {
                var ctrl = (HybridWebView)bindable;
                ctrl.FitPage = newValue;
            }, null, null);
    
    
    
    public bool UseWideViewPort
    {
        get { return (bool)GetValue(UseWideViewPortProperty); }
        set { SetValue(UseWideViewPortProperty, value); }
    }
    /// <summary>
    /// Unlike FitPage, this flag is true when nothing sets or binds it.
    /// </summary>
    public static BindableProperty UseWideViewPortProperty =
        BindableProperty.Create<HybridWebView, bool>(ctrl => ctrl.UseWideViewPort, true, BindingMode.TwoWay
            , null, null, (bindable, oldValue, newValue) =>
            {
                var ctrl = (HybridWebView)bindable;
                ctrl.UseWideViewPort = newValue;
            }, null, null);
}
