/*
 * Contract for picking files. SelectFile returns nothing, so results arrive through the
 * FileSelectedNewFile or FileSelectedMoreFile events.
 */
using System;
using NorroTec.Core.Enum;
using NorroTec.Core.Events;
using NorroTec.Core.Model;

namespace NorroTec.Core.Interfaces
{
    public interface IFileService
    {
        event EventHandler<FileSourceEventArgs> FileSelectedNewFile;
        event EventHandler<FileSourceEventArgs> FileSelectedMoreFile;
        void SelectFile();

        byte[] FileByte(string pathFile);
        AttachmentType AttachmentType { get; set; }


    }
}
