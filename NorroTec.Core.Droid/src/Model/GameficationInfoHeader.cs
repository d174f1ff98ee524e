/*
 * Group header for a grouped list: the items are the list itself, labeled with a symbol string and
 * a title.
 */
using NorroTec.Core.Resource;
using System.Collections.Generic;
using Xamarin.Forms;

namespace NorroTec.Core.Model
{
    public class GameficationInfoHeader : List<object>
    {
        public string Symbol { get; set; }

        public string Title { get; set; }
    }
}
