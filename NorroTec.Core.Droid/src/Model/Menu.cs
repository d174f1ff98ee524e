/*
 * One menu entry, with a title, icon and optional notification count. What selecting it does is
 * given by an action type, a target page type or a custom action.
 */
using NorroTec.Core.Enum;
using NorroTec.Core.Page.MenuPage;
using Xamarin.Forms;

namespace NorroTec.Core.Model
{
    public class Menu
    {
        public string Title { get; set; }

        public string IconSource { get; set; }

        public bool ShowNotificationQuantity { get; set; }

        public int NotificationQuantity { get; set; }

        public TypeMenuAction MenuAction { get; set; }

        /// <summary>
        /// Defaults to black unless set.
        /// </summary>
        public Color TitleColor { get; set; } = Color.Black;

        public System.Type TargetType { get; set; }

        public IMenuCustomAction CustomAction { get; set; }

        public string Tag { get; set; }
    }
}
