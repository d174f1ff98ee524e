/*
 * Builds the about screen as one vertical scrolling stack: a logo, a fixed Portuguese description,
 * a tappable terms-and-policy link, an optional licence line and the app version. Initialize sets
 * the title, icon and back-home flag. It reads system information only when the SysInfo
 * functionality is enabled. It then passes the assembled scroll view to the inherited
 * createLayout.
 */
using Xamarin.Forms;
using NorroTec.Base;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using System;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using System.Json;

namespace NorroTec.Page
{
    public class AboutPage : NorroTec.Core.Page.AboutPage
    {
		public AboutPage()
		{			
		}

        /// <summary>
        /// Every view is a local created here, so calling this again rebuilds all controls instead
        /// of reusing earlier ones; the last step hands the finished tree to createLayout.
        /// </summary>
        public override void Initialize()
        {
            Title = TitlePage;
			Icon = IconNamePage;
            BackHome = true;

            var siteLogo = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Source = "logo_colorful.png",
                HeightRequest = 150,
                Margin = 20
            };

            // The text joins three paragraphs, each separated by two Environment.NewLine values,
            // which leaves a blank line between paragraphs in the centred label.
            var license = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,

                TextColor = Skin.labelBlackColor,
                HorizontalTextAlignment = TextAlignment.Center,
                Text =
                    "A base para o crescimento é a educação e por isso o evolua está de cara nova!" + Environment.NewLine +
                    Environment.NewLine +
                    "Agora muito mais intuitivo e simples de navegar, com clareza de quais treinamentos são essenciais para sua atuação aqui na Empresa Modelo. No evolua, você pode se matricular para os treinamentos presenciais, navegar nas trilhas e cursos online disponíveis, assistir vídeos sobre o nosso negócio e acompanhar seus certificados e vencimentos." + Environment.NewLine +
                  Environment.NewLine +  "De pessoas para pessoas. Evoluímos, evolua com a gente!"
            };

            var mobileTechnologi = new Label()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.Blue,
                Text = AppResource.TermsAndPolicy,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            // A Label raises no click event of its own, so this recognizer makes the terms text
            // act as a link; each tap builds a Uri from Client.AboutPrivacyPolicy and hands it to
            // Device.OpenUri, which opens it outside the app.
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (s, e) =>
            {
                Device.OpenUri(new Uri(NorroTec.Base.Client.AboutPrivacyPolicy));
            };

            mobileTechnologi.GestureRecognizers.Add(tapGesture);

            // Stays null unless the SysInfo functionality is enabled, and the licence label below
            // shows an empty string in that case.
            SysInfoData sysInfo = null;
            if (Functionality.ValidateFunctionality(NorroTec.Core.Enum.TypeFunctionality.SysInfo))
            {
                // The using block disposes DataSysInfo as soon as GetSysInfo returns, and also
                // when it throws.
                using (var dataSysInfo = new DataSysInfo())
                {
                    sysInfo = dataSysInfo.GetSysInfo();
                }
            }

            // When sysInfo is present, the text starts with a newline so the licence line sits a
            // blank line below the link; it reads as the LicentiateFor resource, the customer
            // name, a dash and the full version name.
            var sysInfoLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,

                TextColor = Skin.labelBlackColor,
                FontSize = Skin.FontSizeSmall,
                XAlign = TextAlignment.Center,
                Text = sysInfo == null ? "" : $"{Environment.NewLine}{AppResource.LicentiateFor} {sysInfo.CustomerName} - {sysInfo.VersionFullName}",
            };

            // string.Format inserts the result of Version.GetVersion() into the
            // AppResource.Version pattern at its {0} placeholder.
            var lblVersion = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,

                TextColor = Skin.labelBlackColor,
                FontSize = Skin.FontSizeSmall,
                XAlign = TextAlignment.Center,
                Text = string.Format(AppResource.Version, NorroTec.Core.Services.Version.GetVersion())
            };

            // Children appear top to bottom in list order with 10 units between them, and the
            // ScrollView lets the long description scroll when it exceeds the screen height.
            var content = new ScrollView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Padding = 15,
                    Spacing = 10,
                    Children =
                    {
                        siteLogo,
                        license,
                        mobileTechnologi,
                        sysInfoLabel,
                        lblVersion
                    }
                }
            };

            createLayout(content);
        }
    }
}
