/*
 * Extends IItemViewController with the carousel's Position and Item, a CollectionChanged event,
 * and two methods that send selected-item and selected-position changes.
 */
using System.Collections.Specialized;
using Xamarin.Forms;

namespace NorroTec.Core.Views
{
    public interface ICarouselViewController : IItemViewController
    {
        bool IgnorePositionUpdates { get; }

        void SendSelectedItemChanged(object item);
        void SendSelectedPositionChanged(int position);

        event NotifyCollectionChangedEventHandler CollectionChanged;

        int Position { get; set; }

        object Item { get; set; }
    }
}
