/*
 * Declares a file picker with SelectFile, two events carrying FileSourceEventArgs, an
 * AttachmentType property and FileByte, which maps a path to a byte array.
 */
using NorroTec.Core.Events;
using NorroTec.Core.Model;
using System;

namespace NorroTec.Core.Interfaces
{
    public interface IFileService
    {
        void SelectFile();
        event EventHandler<FileSourceEventArgs> FileSelectedNewFile;

        byte[] FileByte(string pathFile);
        AttachmentType AttachmentType { get; set; }
        event EventHandler<FileSourceEventArgs> FileSelectedMoreFile;
    }
}
