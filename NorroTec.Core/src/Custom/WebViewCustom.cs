/*
 * Extends the Forms WebView with bindable settings, a host callback interface and a string
 * callback delegate. The class only stores these values: none of its members reads them or calls
 * the interface, so any behaviour depends on code that consumes the view. The first six properties
 * use the generic Create overload with OneWay mode, and each changed callback writes the new value
 * back through its CLR setter.
 */
using System;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Resource;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorroTec.Core.Custom
{
    public class WebViewCustom : WebView
    {
        /// <summary>
        /// This is the host contract. Assign delegateWebViewCustom so that code reading the view
        /// can reach OnClosePage, OnFinishWebPage and OnOpenObject.
        /// </summary>
        public interface IWebViewCustom
		{
            void OnClosePage();
            void OnFinishWebPage();
            void OnOpenObject(TypeOpenObjectOrigin objectOpenOrigin, string query);
		}

        public IWebViewCustom delegateWebViewCustom { get; set; }
		/// <summary>
		/// This is a plain CLR property, not a bindable one, so a binding cannot target it.
		/// </summary>
		public string FileName { get; set; }

        /// <summary>
        /// The default is an empty string, so a reader sees an empty string, not null, until a
        /// value is set.
        /// </summary>
        public static BindableProperty TicketProperty = BindableProperty.Create<WebViewCustom, string>(ctrl => ctrl.Ticket, string.Empty, BindingMode.OneWay,
            null, null, (BindableObject bindable, string oldValue, string newValue) =>
            {
                ((WebViewCustom)bindable).Ticket = newValue;
            });
		public string Ticket
        {
			get { return ((string)GetValue(TicketProperty)); }
			set { SetValue(TicketProperty, value); }
		}

		public static BindableProperty UrlProperty = BindableProperty.Create<WebViewCustom, string>(ctrl => ctrl.Url, string.Empty, BindingMode.OneWay,
			null, null, (BindableObject bindable, string oldValue, string newValue) =>
			{
				((WebViewCustom)bindable).Url = newValue;
			});
		public string Url
		{
			get { return ((string)GetValue(UrlProperty)); }
			set { SetValue(UrlProperty, value); }
		}

		public static BindableProperty ServerProperty = BindableProperty.Create<WebViewCustom, string>(ctrl => ctrl.Server, string.Empty, BindingMode.OneWay,
			null, null, (BindableObject bindable, string oldValue, string newValue) =>
			{
				((WebViewCustom)bindable).Server = newValue;
			});
		public string Server
		{
			get { return ((string)GetValue(ServerProperty)); }
			set { SetValue(ServerProperty, value); }
		}

		/// <summary>
		/// FitPage defaults to false.
		/// </summary>
		public static BindableProperty FitPageProperty = BindableProperty.Create<WebViewCustom, bool>(ctrl => ctrl.FitPage, false, BindingMode.OneWay,
			null, null, (BindableObject bindable, bool oldValue, bool newValue) =>
			{
				((WebViewCustom)bindable).FitPage = newValue;
			});
		public bool FitPage
        {
			get { return ((bool)GetValue(FitPageProperty)); }
			set { SetValue(FitPageProperty, value); }
		}

		/// <summary>
		/// Unlike FitPage, this flag starts as true.
		/// </summary>
		public static BindableProperty UseWideViewPortProperty = BindableProperty.Create<WebViewCustom, bool>(ctrl => ctrl.UseWideViewPort, true, BindingMode.OneWay,
			null, null, (BindableObject bindable, bool oldValue, bool newValue) =>
			{
				((WebViewCustom)bindable).UseWideViewPort = newValue;
			});
		public bool UseWideViewPort
		{
			get { return ((bool)GetValue(UseWideViewPortProperty)); }
			set { SetValue(UseWideViewPortProperty, value); }
		}

		/// <summary>
		/// The default is null, so a reader must handle the unset case apart from any number.
		/// </summary>
		public static BindableProperty TextZoomAndroidProperty = BindableProperty.Create<WebViewCustom, int?>(ctrl => ctrl.TextZoomAndroid, null, BindingMode.OneWay,
			null, null, (BindableObject bindable, int? oldValue, int? newValue) =>
			{
				((WebViewCustom)bindable).TextZoomAndroid = newValue;
			});
		public int? TextZoomAndroid
		{
			get { return ((int?)GetValue(TextZoomAndroidProperty)); }
			set { SetValue(TextZoomAndroidProperty, value); }
		}

		/// <summary>
		/// This property uses the string-name Create overload with TwoWay mode and defaults to
		/// true.
		/// </summary>
		public static BindableProperty OpenBrowserWithDifferentDomainLinkProperty =
			BindableProperty.Create("OpenBrowserWithDifferentDomainLink", typeof(bool), typeof(WebViewCustom), true, BindingMode.TwoWay);
		public bool OpenBrowserWithDifferentDomainLink
		{
			get { return (bool)GetValue(OpenBrowserWithDifferentDomainLinkProperty); }
			set { SetValue(OpenBrowserWithDifferentDomainLinkProperty, value); }
		}

		/// <summary>
		/// The default is null rather than an empty array, so readers must check for null before
		/// iterating.
		/// </summary>
		public static BindableProperty PagesToCloseProperty =
			BindableProperty.Create("PagesToClose", typeof(string[]), typeof(WebViewCustom), null, BindingMode.TwoWay);
		public string[] PagesToClose
		{
			get { return (string[])GetValue(PagesToCloseProperty); }
			set { SetValue(PagesToCloseProperty, value); }
		}

		/// <summary>
		/// ForceViewer defaults to false and binds OneWay.
		/// </summary>
		public static BindableProperty ForceViewerProperty =
			BindableProperty.Create("ForceViewer", typeof(bool), typeof(WebViewCustom), false, BindingMode.OneWay);
		public bool ForceViewer
		{
			get { return (bool)GetValue(ForceViewerProperty); }
			set { SetValue(ForceViewerProperty, value); }
		}

		/// <summary>
		/// This is a public delegate field, not an event: anyone holding the view can replace or
		/// invoke it, and it stays null until assigned.
		/// </summary>
		public EventHandler<string> OnCallback;

		/// <summary>
		/// The default is null, so a reader must check for an unset value.
		/// </summary>
		public static BindableProperty UrlMonitoringCallbackProperty =
			BindableProperty.Create("UrlMonitoringCallback", typeof(string), typeof(WebViewCustom), null, BindingMode.OneWay);
		public string UrlMonitoringCallback
		{
			get { return (string)GetValue(UrlMonitoringCallbackProperty); }
			set { SetValue(UrlMonitoringCallbackProperty, value); }
		}
    }
}
