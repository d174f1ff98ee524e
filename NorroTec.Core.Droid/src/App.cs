using System;
using System.Collections.Generic;
using Xamarin.Forms;
using NorroTec.Core.Page;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.Custom;
using Plugin.FirebasePushNotification;
using NorroTec.Core.Helpers;

namespace NorroTec.Core
{
	/// <summary>
	/// Static Instance always points to the last App built, so other code can switch screens
	/// through it.
	/// </summary>
	public class App : Xamarin.Forms.Application, ILogin
	{
		public static App Instance;
		private string notificationContent;

		/// <summary>
		/// Lista com os parâmetros iniciais que o app recebe, é preenchido quando tem compatilhamento de arquivos ou url via SCHEME.
		/// </summary>
		public List<KeyValuePair<string, string>> Parameters { get; protected set; }

		/// <summary>
		/// Contrutor que inicializa o App ao fazer o login.
		/// </summary>
		public App(String notificationContent)
		{
			// Instance must be set before Initialize, since the login page receives this App.
			Instance = this;
			this.notificationContent = notificationContent;
			Initialize();
		}

		/// <summary>
		/// Contrutor que inicializa o App ao receber um arquivo de um aplicativo externo, exemplo: WhatsApp.
		/// </summary>
		public App(String notificationContent, List<KeyValuePair<string, string>> parameters)
		{
			Instance = this;
			this.Parameters = parameters;
			this.notificationContent = notificationContent;
			Initialize();
		}


		/// <summary>
		/// Inicializa o app com a página de login. Manter o código abaixo em todos os projetos que usam o Core.
		/// </summary>
		public virtual void Initialize()
		{
			// Subclasses overriding this must still set a login page, or the app starts with no
			// screen.
			MainPage = new NavigationPageCustom(LoginPage.GetInstance(this));
		}

		/// <summary>
		/// Executa a inicialização do app caso tenha recebido um notification cloud messaging, e ativa a tela principal.
		/// </summary>
		/// <param name="notificationContent"></param>
		public void ShowMainPageWithNotificationContent(string notificationContent)
		{
			// Stored so later calls to ShowMainPage reuse the same notification content.
			this.notificationContent = notificationContent;
			MainPage = NorroTec.Core.Page.MainPage.GetInstance(notificationContent);
		}

		/// <summary>
		/// Retorna se o último ticket é carregado é válido.
		/// </summary>
		/// <returns></returns>
		public bool IsAuthenticated()
		{
			DataAuthentication dataAuthentication = new DataAuthentication();
			Authentication authentication = dataAuthentication.GetAuthentication();

			// Authenticated only when a stored authentication exists and its ticket is not empty.
			return (authentication != null && !string.IsNullOrEmpty(authentication.Ticket));
		}

		/// <summary>
		/// Ativa a página que avisa o período de restrição de acesso.
		/// </summary>
		/// <param name="accessPeriod">Dados do período de restrição de acesso.</param>
		public virtual void ShowAccessRestrictionPeriodPage(AccessPeriod accessPeriod)
		{
			MainPage = new NavigationPageCustom(AccessRestrictionPeriodPage.GetInstance(accessPeriod))
			{
				BarBackgroundColor = CustomizationApp.GetCustomization().NavigationBarBackgroundColor,
				BarTextColor = CustomizationApp.GetCustomization().NavigationBarTextColor
			};
		}

		/// <summary>
		/// Recebe o ticket da url via Scheme de Link e faz a compartilha com a página MainApp.
		/// </summary>
		public string URLTicket { get; set; }

		/// <summary>
		/// Ativa a tela principal.
		/// </summary>
		public virtual void ShowMainPage()
		{
			MainPage = NorroTec.Core.Page.MainPage.GetInstance(notificationContent);
		}

		/// <summary>
		/// Realiza o logout do app, neste caso limpa os parâmetros e ativa a página de login.
		/// </summary>
		public virtual void Logout()
		{
			// Parameters are dropped so shared files or links are not reused by the next user.
			Parameters = null;
			MainPage = new NavigationPageCustom(NorroTec.Core.Page.LoginPage.GetInstance(this));
		}
	}
}
