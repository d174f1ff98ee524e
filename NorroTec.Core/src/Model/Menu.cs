using System;

namespace NorroTec.Core.Model
{
    /// <summary>
    /// One menu entry; MenuAction decides which of TargetType, CustomAction or TitleColor is used.
    /// </summary>
    public class Menu
    {
        /// <summary>
        /// Starts black so an entry that never sets TitleColor still has visible text.
        /// </summary>
        private Xamarin.Forms.Color titleColor = Xamarin.Forms.Color.Black;

        public string Title { get; set; }

        public string IconSource { get; set; }

        public bool ShowNotificationQuantity { get; set; }

        public int NotificationQuantity { get; set; }

        //
        // Identifica o tipo de comportamento do menu ao ser carregado
        //
        public Enum.TypeMenuAction MenuAction { get; set; }

        //
        // Identifica a página a ser carregada
        // Obs: Utilizado quando MenuAction = Enum.TypeMenuAction.LoadPage ou Enum.TypeMenuAction.CustomPage
        //
        public Type TargetType { get; set; }

        //
        // Identifica a cor do texto dependendo do plano de fundo utilizado
        // Obs: Utilizado quando MenuAction = Enum.TypeMenuAction.ExternalLink
        //
        public Xamarin.Forms.Color TitleColor {
            get
            {
                return this.titleColor;
            }
            set
            {
                this.titleColor = value;
            }
        }

        //
        // Interface com o contrato a ser carregado
        // Obs: Utilizado quando MenuAction = Enum.TypeMenuAction.CustomAction
        //
        public NorroTec.Core.Page.MenuPage.IMenuCustomAction CustomAction { get; set; }

        //
        // Identificador principal do Menu
        //
        public string Tag { get; set; }
    }
}
