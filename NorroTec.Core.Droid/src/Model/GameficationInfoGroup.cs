/*
 * Generic wrapper that holds a list of items of a single type in Data.
 */
using System.Collections.Generic;

namespace NorroTec.Core.Model
{
    public class GameficationInfoGroup<T>
    {
        public List<T> Data { get; set; }
    }
}
