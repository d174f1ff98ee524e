/*
 * Event data carrying a selected gallery file as a string. Null or empty input throws
 * ArgumentNullException, so FileSelected always holds text.
 */
using System;

namespace NorroTec.Core.Events
{
    public class GallerySourceEventArgs
    {
        public GallerySourceEventArgs(string fileSelected)
        {
            if (string.IsNullOrEmpty(fileSelected))
            {
                throw new ArgumentNullException("fileSelected");
            }

            FileSelected = fileSelected;
        }

        public string FileSelected { get; private set; }
    }
}
