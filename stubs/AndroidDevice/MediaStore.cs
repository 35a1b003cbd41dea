// Stand-in for an Android device (not a device): the media store over the MP4 files under the
// storage folder (recursive), read through the activity's content resolver into a cursor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace AndroidDevice.android.net
{
    public sealed class Uri
    {
        readonly string _text;
        public Uri(string text) { _text = text; }
        public override string ToString() { return _text; }
    }
}

namespace AndroidDevice.android.provider
{
    public static class MediaStore
    {
        public static class Video
        {
            public static class Media
            {
                public static readonly net.Uri EXTERNAL_CONTENT_URI = new net.Uri("content://media/external/video/media");
            }
        }
    }
}

namespace AndroidDevice.android.content
{
    public sealed class ContentResolver
    {
        /// <summary>
        /// One row per .mp4 file under the storage folder, by path. Columns: _id (from the path),
        /// _data (absolute path), title (name without extension), duration (ms from the MP4
        /// header, 0 if unreadable). The only selection is "_id=?".
        /// </summary>
        public database.Cursor query(net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            if (uri != provider.MediaStore.Video.Media.EXTERNAL_CONTENT_URI) throw new ArgumentException("Unknown URI " + uri);
            if (selection != null && selection != "_id=?") throw new ArgumentException("Unsupported selection " + selection);
            var root = Device.storagePath;
            var files = Directory.Exists(root)
                ? Directory.EnumerateFiles(root, "*.mp4", new EnumerationOptions { RecurseSubdirectories = true, MatchCasing = MatchCasing.CaseInsensitive })
                : Enumerable.Empty<string>();
            var rows = new List<object[]>();
            foreach (var path in files.Select(Path.GetFullPath).OrderBy(p => p, StringComparer.Ordinal))
            {
                long id = BitConverter.ToInt64(MD5.HashData(Encoding.UTF8.GetBytes(path)), 0) & int.MaxValue;
                if (selection != null && id.ToString() != selectionArgs[0]) continue;
                rows.Add(projection.Select(c => Column(c, id, path)).ToArray());
            }
            return new database.Cursor(rows);
        }

        static object Column(string name, long id, string path)
        {
            switch (name)
            {
                case "_id": return id;
                case "_data": return path;
                case "title": return Path.GetFileNameWithoutExtension(path);
                case "duration": return Mp4Header.TryRead(path, out long ms, out _, out _) ? ms : 0L;
                default: throw new ArgumentException("Invalid column " + name);
            }
        }
    }
}

namespace AndroidDevice.android.database
{
    /// <summary>Starts before the first row.</summary>
    public sealed class Cursor
    {
        readonly List<object[]> _rows;
        int _position = -1;

        public Cursor(List<object[]> rows) { _rows = rows; }

        public int getCount() { return _rows.Count; }
        public bool moveToNext() { if (_position < _rows.Count) _position++; return _position < _rows.Count; }
        public long getLong(int column) { return Convert.ToInt64(_rows[_position][column]); }
        public string getString(int column) { return Convert.ToString(_rows[_position][column]); }
        public void close() { }
    }
}
