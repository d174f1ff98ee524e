/*
 * A list of arbitrary items that also carries a symbol and a title, so it can act as a headed
 * group.
 */
using System.Collections.Generic;


namespace NorroTec.Core.Model
{
    public class GameficationInfoHeader : List<object>
    {
        public string Symbol { get; set; }
        public string Title { get; set; }
    }
}
