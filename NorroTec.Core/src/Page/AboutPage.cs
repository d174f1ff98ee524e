/*
 * Builds a fixed About screen: a scrolling vertical stack of labels for the app name, a
 * description, a contact mail link, a terms link, an optional licence line and the version. The
 * constructor runs PreInit, which sets the title, icon and BackHome, then Initialize, which builds
 * the labels and hands the scroll view to createLayout, and then records the page visit. Because
 * the constructor is protected, outside code gets the page through GetInstance, where a registered
 * custom subclass takes precedence.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using NorroTec.Core.Services;
using System;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
    public class AboutPage : ContentPageBase
    {
        /// <summary>
        /// Shared by every GetInstance call; its HasCustom answer decides whether a custom subclass
        /// replaces this page.
        /// </summary>
        private static InstancesController<AboutPage> ictrl = new InstancesController<AboutPage>();

        /// <summary>
        /// These are static and can be read without building a page. IconNameMenu always returns
        /// the light image, while the page and home icons go through Utility helpers that are given
        /// both variants.
        /// </summary>
        public static string TitlePage { get { return AppResource.About; } }
        public static string IconNamePage { get { return Utility.GetResourceNavigationBar("ic_help_light.png", "ic_help_dark.png"); } }
        public static string IconNameMenu { get { return "ic_help_light.png"; } }
        public static string IconNameHome { get { return Utility.GetResourceHome("ic_help_light.png", "ic_help_dark.png"); } }

        public static AboutPage GetInstance()
        {
            // When HasCustom is true, the controller creates the page; otherwise each call builds
            // a new base page, and nothing is cached here.
            return ictrl.HasCustom()
                    ? ictrl.GetInstance(0)
                    : new AboutPage();
        }

        [IoCConstructor(0)]
        protected AboutPage()
        {
            // Both calls are virtual and run inside the base constructor, so an override executes
            // before the subclass constructor body and cannot rely on fields that body sets.
            PreInit();
            Initialize();
            TrackAppPage("AboutPage");
        }

        public virtual void PreInit()
        {
            this.Title = TitlePage;
            this.Icon = IconNamePage;
            this.BackHome = true;
        }

        public virtual void Initialize()
        {
            var lblNameApp = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                FontSize = 18,
                Text = $"CylaLia® NorroTec"
            };


            // The trailing line breaks leave blank space before the contact link.
            var lblDescriptionApp = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                FontSize = 18,
                Text = $"O CylaLia® NorroTec é o aplicativo que facilita o acesso de forma ágil e prática aos treinamentos*, avaliações* e biblioteca de arquivos** disponibilizados por sua organização no CylaLia® Performa, contribuindo ainda mais para o aumento da performance e do desenvolvimento humano.{Environment.NewLine}{Environment.NewLine}" +
                        $"A possibilidade de acesso às informações de forma simples, em qualquer lugar e a qualquer momento, expande ainda mais a oportunidade de aprendizagem, contribuindo para o aumento do desempenho, do desenvolvimento humano e da prática da Alta Performance.{Environment.NewLine}{Environment.NewLine}{Environment.NewLine}" +
                        $"*Acesso aos pacotes SCORM dos cursos do tipo Web, às avaliações dos cursos do tipo Avaliação e às informações dos eventos dos cursos do tipo Presencial.{Environment.NewLine}" +
                        $"**Acesso aos arquivos da Biblioteca com extensões permitidas pelos dispositivos utilizados." +
                        $"{Environment.NewLine}"
            };

            // LabelHtmlCustom takes the HTML in Text and the target separately in Url; the two
            // hold the same address, so change them together.
            var lblContact = new LabelHtmlCustom
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Skin.labelBlackColor,
                FontSize = 18,
                Text = "<p style='color:black;background-color:white;font-family:HelveticaNeue-Medium;font-size:14px'>Contato: <a href='mailto:contato@empresa.example'>contato@empresa.example</a></p>",
                Url = "mailto:contato@empresa.example"
            };

            // As with the contact label, the anchor href and Url must match.
            var LblUriTermos = new LabelHtmlCustom
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Skin.labelBlackColor,
                FontSize = 18,
                Text = "<p style='color:black;background-color:white;font-family:HelveticaNeue-Medium;font-size:14px'><a href='http://www.empresa.example/performa/politica-privacidade.aspx'>Termos de Uso do Aplicativo e Pol&iacute;ticas de Privacidade</a></p>",
                Url = "http://www.empresa.example/performa/politica-privacidade.aspx"
            };

            // Licence data is read only when the SysInfo functionality is enabled; otherwise
            // sysInfo stays null.
            SysInfoData sysInfo = null;
            if (Base.Functionality.ValidateFunctionality(Enum.TypeFunctionality.SysInfo))
            {
                var dataSysInfo = new DataSysInfo();
                sysInfo = dataSysInfo.GetSysInfo();
            }

            // With no sysInfo the label gets empty text but is still added, so it keeps its slot
            // and spacing in the stack. With data, it shows two blank lines, then the
            // LicentiateFor text, the customer name, a dash and the full version name.
            var lblCompany = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = sysInfo == null ? string.Empty : $"{Environment.NewLine}{Environment.NewLine}{AppResource.LicentiateFor} {sysInfo.CustomerName} - {sysInfo.VersionFullName}"
            };

            // AppResource.Version is used as a format string and receives the platform version
            // string as its first argument.
            var lblVersion = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = string.Format(AppResource.Version, Services.Version.GetVersion())
            };

            // The stack sits in a ScrollView, so the long description can scroll on short screens;
            // the children appear top to bottom in the order they are added below.
            var scrollViewContent = new ScrollView() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            var layout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(15),
                Spacing = 10
            };
            layout.Children.Add(lblNameApp);
            layout.Children.Add(lblDescriptionApp);
            layout.Children.Add(lblContact);
            layout.Children.Add(LblUriTermos);
            layout.Children.Add(lblCompany);
            layout.Children.Add(lblVersion);
            scrollViewContent.Content = layout;
            createLayout(scrollViewContent);
        }
    }
}
