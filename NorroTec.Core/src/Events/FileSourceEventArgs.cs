/*
 * Event data carrying the FileParameter a user picked. Construction throws ArgumentNullException
 * when no file is given, so FileSelected is never null.
 */
using System;
using NorroTec.Core.Helpers;

namespace NorroTec.Core.Events
{
    public class FileSourceEventArgs
    {
        public FileSourceEventArgs(FileParameter fileSelected)
        {
            if (fileSelected == null)
            {
                throw new ArgumentNullException("Arquivo nao selecionado");
            }

            FileSelected = fileSelected;
        }

        public FileParameter FileSelected { get; private set; }
    }
}
