// Stand-in for Mono.Android's Android.Database.ICursor, with the list-backed cursor that ContentResolver.Query returns.
using System;
using System.Collections.Generic;

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int GetColumnIndexOrThrow(string columnName);
        bool MoveToFirst();
        string GetString(int columnIndex);
    }

    internal sealed class ListCursor : Java.Lang.Object, ICursor
    {
        readonly string[] columns;
        readonly List<object[]> rows;
        int position = -1;

        internal ListCursor(string[] columns, List<object[]> rows)
        {
            this.columns = columns;
            this.rows = rows;
        }

        public int GetColumnIndexOrThrow(string columnName)
        {
            int index = Array.IndexOf(columns, columnName);
            if (index < 0)
                throw new Java.Lang.IllegalArgumentException($"column '{columnName}' does not exist");
            return index;
        }

        public bool MoveToFirst()
        {
            position = 0;
            return position < rows.Count;
        }

        public string GetString(int columnIndex)
        {
            // Android cursors throw CursorIndexOutOfBoundsException when off a row; this stub
            // throws IllegalStateException instead.
            if (position < 0 || position >= rows.Count)
                throw new Java.Lang.IllegalStateException("cursor is not on a row");
            return rows[position][columnIndex]?.ToString();
        }
    }
}
