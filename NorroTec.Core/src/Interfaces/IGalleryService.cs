/*
 * Declares a gallery selection call and an event carrying GallerySourceEventArgs.
 */
using NorroTec.Core.Events;
using System;

namespace NorroTec.Core.Interfaces
{
    public interface IGalleryService
    {
        void SelectGallery();
        event EventHandler<GallerySourceEventArgs> GallerySelected;
    }
}
