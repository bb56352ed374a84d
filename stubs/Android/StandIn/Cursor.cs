// The Android stand-in's cursor (not an Android API): the rows of a provider query, read at once,
// positioned before the first row as Android's cursors are.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Android.Database;
using Microsoft.Data.Sqlite;

namespace AndroidStandIn
{
    sealed class Cursor : ICursor
    {
        readonly string[] columns;
        readonly List<object[]> rows = new List<object[]>();
        int position = -1;

        internal Cursor(SqliteDataReader reader)
        {
            columns = new string[reader.FieldCount];
            for (int i = 0; i < columns.Length; i++) columns[i] = reader.GetName(i);
            while (reader.Read())
            {
                var row = new object[columns.Length];
                reader.GetValues(row);
                rows.Add(row);
            }
        }

        public int Count => rows.Count;

        public bool MoveToPosition(int position)
        {
            this.position = Math.Clamp(position, -1, rows.Count);
            return this.position >= 0 && this.position < rows.Count;
        }

        public bool MoveToFirst() => MoveToPosition(0);
        public bool MoveToNext() => MoveToPosition(position + 1);

        public int GetColumnIndex(string columnName) => Array.FindIndex(columns, c => string.Equals(c, columnName, StringComparison.OrdinalIgnoreCase));

        public int GetColumnIndexOrThrow(string columnName)
        {
            int i = GetColumnIndex(columnName);
            return i >= 0 ? i : throw new ArgumentException("column '" + columnName + "' does not exist");
        }

        object Value(int columnIndex) => rows[position][columnIndex] is DBNull ? null : rows[position][columnIndex];

        public string GetString(int columnIndex) => Value(columnIndex) is byte[] b ? Encoding.UTF8.GetString(b) : Convert.ToString(Value(columnIndex), CultureInfo.InvariantCulture);

        public long GetLong(int columnIndex) => Value(columnIndex) is string s
            ? (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0)
            : Convert.ToInt64(Value(columnIndex) ?? 0L, CultureInfo.InvariantCulture);

        public int GetInt(int columnIndex) => (int)GetLong(columnIndex);

        public byte[] GetBlob(int columnIndex) => Value(columnIndex) is string s ? Encoding.UTF8.GetBytes(s) : (byte[])Value(columnIndex);

        public void Close() { }
        public void Dispose() { }
    }
}
