/*
 * SelectGallery returns nothing, and its result comes through the GallerySelected event.
 */
using System;
using NorroTec.Core.Events;

namespace NorroTec.Core.Interfaces
{
    public interface IGalleryService
    {
        void SelectGallery();
        event EventHandler<GallerySourceEventArgs> GallerySelected;
    }
}
