/*
 * Builds an "about" screen with these parts stacked inside a scroll view: a bold title, a long
 * description, tappable HTML labels for contact and terms of use, an optional customer/version
 * line and an app version line. The static GetInstance factory either uses a registered custom
 * controller or calls the protected constructor. The constructor runs PreInit, then Initialize,
 * then records the page view. The customer line depends on a functionality check and a local data
 * lookup, so it can be empty while the rest of the page still renders.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using NorroTec.Core.Services;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
	public class AboutPage : ContentPageBase
	{
		#region Prepare

		/// <summary>
		/// Shared by all AboutPage requests; GetInstance consults it first so that a registered
		/// custom instance can replace the default page.
		/// </summary>
		private static InstancesController<AboutPage> ictrl = new InstancesController<AboutPage>();

		public static string TitlePage { get { return AppResource.About; } }
		/// <summary>
		/// The navigation-bar and home icons let Utility pick between a light and a dark file,
		/// while the menu icon is always the light file.
		/// </summary>
		public static string IconNamePage { get { return Utility.GetResourceNavigationBar("ic_help_light.png", "ic_help_dark.png"); } }
		public static string IconNameMenu { get { return "ic_help_light.png"; } }
		public static string IconNameHome { get { return Utility.GetResourceHome("ic_help_light.png", "ic_help_dark.png"); } }

		public static AboutPage GetInstance()
		{
			// When the controller reports a custom registration, it supplies the page; otherwise
			// the default page is built directly, so callers never touch the protected
			// constructor.
			if (ictrl.HasCustom())
				return ictrl.GetInstance();

			return new AboutPage();
		}

		[IoCConstructor]
		protected AboutPage()
		{
			// PreInit sets title, icon and BackHome before Initialize builds the content. Both are
			// virtual and called from the constructor, so an override in a derived class runs
			// before that class's own constructor body.
			PreInit();
			Initialize();
			// The page view is recorded only after the whole layout has been built.
			TrackAppPage("AboutPage", null, null, false, false);
		}

		public virtual void PreInit()
		{
			Title = TitlePage;
			Icon = IconNamePage;
			BackHome = true;
		}

		/// <summary>
		/// In the description's format, {0} is the line break. The text reads: first paragraph, one
		/// blank line, second paragraph, two blank lines, then the two footnotes on consecutive
		/// lines and a trailing newline. The contact and terms labels carry their target both
		/// inside the HTML anchor and in Url.
		/// </summary>
		public virtual void Initialize()
		{
			// Titulo da Pagina
			var titulo = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontAttributes = (FontAttributes)FontAttributes.Bold,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				FontSize = 18,
				Text = "CylaLia® NorroTec"
			};

			// Descrição da Pagina
			var desc = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				FontSize = 18,
				Text = string.Format
				(
					"{1}"
					+ "{0}"
					+ "{0}{2}"
					+ "{0}"
					+ "{0}"
					+ "{0}{3}"
					+ "{0}{4}"
					+ "{0}",
					System.Environment.NewLine,
					@"O CylaLia® NorroTec é o aplicativo que facilita o acesso de forma ágil e prática aos treinamentos*, avaliações* e biblioteca de arquivos** disponibilizados por sua organização no CylaLia® Performa, contribuindo ainda mais para o aumento da performance e do desenvolvimento humano.",
					@"A possibilidade de acesso às informações de forma simples, em qualquer lugar e a qualquer momento, expande ainda mais a oportunidade de aprendizagem, contribuindo para o aumento do desempenho, do desenvolvimento humano e da prática da Alta Performance.",
					@"*Acesso aos pacotes SCORM dos cursos do tipo Web, às avaliações dos cursos do tipo Avaliação e às informações dos eventos dos cursos do tipo Presencial.",
					@"**Acesso aos arquivos da Biblioteca com extensões permitidas pelos dispositivos utilizados."
				)
			};

			// Contato
			var email = new LabelHtmlCustom()
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Skin.labelBlackColor,
				FontSize = 18,
				Text = "<p style='color:black;background-color:white;font-family:HelveticaNeue-Medium;font-size:14px'>Contato: <a href='mailto:contato@fabricante.example'>contato@fabricante.example</a></p>",
				Url = "mailto:contato@fabricante.example"
			};

			// Link dos Termos de Uso
			var termos = new LabelHtmlCustom()
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Skin.labelBlackColor,
				FontSize = 18,
				Text = "<p style='color:black;background-color:white;font-family:HelveticaNeue-Medium;font-size:14px'><a href='http://www.fabricante.example/performa/politica-privacidade.aspx'>Termos de Uso do Aplicativo e Pol&iacute;ticas de Privacidade</a></p>",
				Url = "http://www.fabricante.example/performa/politica-privacidade.aspx"
			};

			// sysInfo stays null unless the SysInfo functionality is enabled, and also when
			// GetSysInfo returns null. In that case the customer/version label gets an empty
			// string: it is still added but shows nothing. With data, the text is two line breaks,
			// then the licence caption, a space, the customer name, " - " and the full version
			// name.
			SysInfoData sysInfo = null;
			if (NorroTec.Core.Base.Functionality.ValidateFunctionality(NorroTec.Core.Enum.TypeFunctionality.SysInfo))
			{
				var dataSysInfo = new DataSysInfo();
				sysInfo = dataSysInfo.GetSysInfo();
			}

			// Cliente e Versão
			var sysInfoDesc = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = sysInfo == null ? string.Empty : string.Format
				(
					"{0}{0}{1} {2} - {3}",
					System.Environment.NewLine,
					AppResource.LicentiateFor,
					sysInfo.CustomerName,
					sysInfo.VersionFullName
				)
			};

			// Versão Nova
			var version = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = string.Format(AppResource.Version, Version.GetVersion())
			};

			// The scroll view lets the long description scroll on small screens. Children appear
			// top to bottom in the listed order, with padding 15 and spacing 10 between items.
			var pageDinamic = new ScrollView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = new StackLayout
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Orientation = StackOrientation.Vertical,
					Padding = 15,
					Spacing = 10,
					Children =
					{
						titulo,
						desc,
						email,
						termos,
						sysInfoDesc,
						version
					}
				}
			};

			// Passes the assembled scroll view to the base class's createLayout as the page body.
			createLayout(pageDinamic);
		}

		#endregion
	}
}
