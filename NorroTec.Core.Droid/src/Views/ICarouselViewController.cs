/*
 * Extends Xamarin.Forms IItemViewController with a settable Position and Item, selection-change
 * senders and a CollectionChanged event. IgnorePositionUpdates is read-only.
 */
using System.Collections.Specialized;

namespace NorroTec.Core.Views
{
    public interface ICarouselViewController : Xamarin.Forms.IItemViewController
    {
        bool IgnorePositionUpdates { get; }
        void SendSelectedItemChanged(object item);
        void SendSelectedPositionChanged(int position);

        event NotifyCollectionChangedEventHandler CollectionChanged;

        int Position { get; set; }

        object Item { get; set; }
    }

}
