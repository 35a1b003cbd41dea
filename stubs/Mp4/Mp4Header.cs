// Stand-in helper for the video decoder and device stand-ins and the web API stand-in: reads the MP4 header (and writes tiny test files).
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

/// <summary>
/// Reads the duration (moov/mvhd) and the video track's size (tkhd) of an MP4 file, and writes
/// minimal header-only MP4 files for tests.
/// </summary>
/// <remarks>
/// Public in Stubs.csproj; projects that link this file next to a reference to Stubs define
/// MP4HEADER_INTERNAL so the two copies do not clash.
/// </remarks>
#if MP4HEADER_INTERNAL
internal
#else
public
#endif
static class Mp4Header
{
    #region Reading

    /// <summary>Reads the header of the file at <paramref name="path"/>; false if missing or not MP4.</summary>
    public static bool TryRead(string path, out long durationMs, out int width, out int height)
    {
        durationMs = 0;
        width = 0;
        height = 0;
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
            return false;
        using (var s = File.OpenRead(path))
            return TryRead(s, out durationMs, out width, out height);
    }

    /// <summary>
    /// Reads from the current position of <paramref name="s"/> (seekable or not); false if it is
    /// not MP4 (no moov/mvhd).
    /// </summary>
    public static bool TryRead(Stream s, out long durationMs, out int width, out int height)
    {
        durationMs = 0;
        width = 0;
        height = 0;
        try
        {
            var header = new byte[16];
            while (true)
            {
                if (!ReadFully(s, header, 8))
                    return false;
                long size = BinaryPrimitives.ReadUInt32BigEndian(header);
                string type = Encoding.ASCII.GetString(header, 4, 4);
                int headerSize = 8;
                if (size == 1)
                {
                    if (!ReadFully(s, header, 8))
                        return false;
                    size = (long)BinaryPrimitives.ReadUInt64BigEndian(header);
                    headerSize = 16;
                }
                else if (size == 0 && type != "moov")
                {
                    return false; // box runs to the end of the file: no moov after it
                }
                if (size != 0 && size < headerSize)
                    return false;

                if (type == "moov")
                {
                    byte[] moov;
                    if (size == 0)
                    {
                        var ms = new MemoryStream();
                        s.CopyTo(ms);
                        moov = ms.ToArray();
                    }
                    else
                    {
                        if (size - headerSize > int.MaxValue)
                            return false;
                        moov = new byte[size - headerSize];
                        if (!ReadFully(s, moov, moov.Length))
                            return false;
                    }
                    return ParseMoov(moov, out durationMs, out width, out height);
                }
                if (!Skip(s, size - headerSize))
                    return false;
            }
        }
        catch (IOException)
        {
            return false;
        }
    }

    private static bool ParseMoov(byte[] moov, out long durationMs, out int width, out int height)
    {
        durationMs = 0;
        width = 0;
        height = 0;
        bool haveMvhd = false;
        bool haveVideo = false;
        foreach (var (type, start, length) in Boxes(moov, 0, moov.Length))
        {
            if (type == "mvhd" && length >= 20)
            {
                int version = moov[start];
                ulong timescale, duration;
                if (version == 1)
                {
                    if (length < 32)
                        return false;
                    timescale = BinaryPrimitives.ReadUInt32BigEndian(moov.AsSpan(start + 20));
                    duration = BinaryPrimitives.ReadUInt64BigEndian(moov.AsSpan(start + 24));
                }
                else
                {
                    timescale = BinaryPrimitives.ReadUInt32BigEndian(moov.AsSpan(start + 12));
                    duration = BinaryPrimitives.ReadUInt32BigEndian(moov.AsSpan(start + 16));
                }
                if (timescale == 0)
                    return false;
                durationMs = (long)(duration * 1000UL / timescale);
                haveMvhd = true;
            }
            else if (type == "trak" && !haveVideo)
            {
                ReadTrak(moov, start, length, out int w, out int h, out bool isVideo);
                if (isVideo || (width == 0 && height == 0 && (w != 0 || h != 0)))
                {
                    width = w;
                    height = h;
                    haveVideo = isVideo;
                }
            }
        }
        return haveMvhd;
    }

    private static void ReadTrak(byte[] b, int start, int length, out int width, out int height, out bool isVideo)
    {
        width = 0;
        height = 0;
        isVideo = false;
        foreach (var (type, s, len) in Boxes(b, start, length))
        {
            if (type == "tkhd")
            {
                // After version/flags: times, track id, reserved, duration (v0: 20 bytes, v1: 32),
                // then 8 reserved, layer, group, volume, reserved (8), matrix (36), width, height.
                int offset = s + 4 + (b[s] == 1 ? 32 : 20) + 52;
                if (offset + 8 <= s + len)
                {
                    width = (int)(BinaryPrimitives.ReadUInt32BigEndian(b.AsSpan(offset)) >> 16);
                    height = (int)(BinaryPrimitives.ReadUInt32BigEndian(b.AsSpan(offset + 4)) >> 16);
                }
            }
            else if (type == "mdia")
            {
                foreach (var (t, hs, hl) in Boxes(b, s, len))
                {
                    if (t == "hdlr" && hl >= 12 && Encoding.ASCII.GetString(b, hs + 8, 4) == "vide")
                        isVideo = true;
                }
            }
        }
    }

    /// <summary>Lists the child boxes (type, content start, content length) of a byte range.</summary>
    private static System.Collections.Generic.IEnumerable<(string, int, int)> Boxes(byte[] b, int start, int length)
    {
        int pos = start;
        int end = start + length;
        while (pos + 8 <= end)
        {
            long size = BinaryPrimitives.ReadUInt32BigEndian(b.AsSpan(pos));
            string type = Encoding.ASCII.GetString(b, pos + 4, 4);
            int headerSize = 8;
            if (size == 1)
            {
                if (pos + 16 > end)
                    yield break;
                size = (long)BinaryPrimitives.ReadUInt64BigEndian(b.AsSpan(pos + 8));
                headerSize = 16;
            }
            else if (size == 0)
            {
                size = end - pos;
            }
            if (size < headerSize || pos + size > end)
                yield break;
            yield return (type, pos + headerSize, (int)size - headerSize);
            pos += (int)size;
        }
    }

    private static bool ReadFully(Stream s, byte[] buffer, int count)
    {
        int read = 0;
        while (read < count)
        {
            int n = s.Read(buffer, read, count - read);
            if (n <= 0)
                return false;
            read += n;
        }
        return true;
    }

    private static bool Skip(Stream s, long count)
    {
        if (s.CanSeek)
        {
            if (s.Position + count > s.Length)
                return false;
            s.Seek(count, SeekOrigin.Current);
            return true;
        }
        var buffer = new byte[81920];
        while (count > 0)
        {
            int n = s.Read(buffer, 0, (int)Math.Min(buffer.Length, count));
            if (n <= 0)
                return false;
            count -= n;
        }
        return true;
    }

    #endregion

    #region Writing

    /// <summary>
    /// Writes a header-only MP4 (ftyp + moov{mvhd, trak{tkhd, mdia{hdlr 'vide'}}}) that
    /// <see cref="TryRead(string, out long, out int, out int)"/> reads back. Not playable media.
    /// </summary>
    public static void WriteMinimal(string path, double seconds, int width, int height)
    {
        const uint timescale = 1000;
        uint duration = (uint)Math.Round(seconds * timescale);
        var matrix = new byte[36];
        BinaryPrimitives.WriteUInt32BigEndian(matrix.AsSpan(0), 0x00010000);
        BinaryPrimitives.WriteUInt32BigEndian(matrix.AsSpan(16), 0x00010000);
        BinaryPrimitives.WriteUInt32BigEndian(matrix.AsSpan(32), 0x40000000);

        var mvhd = new MemoryStream();
        U32(mvhd, 0);                       // version 0, flags
        U32(mvhd, 0); U32(mvhd, 0);         // creation, modification
        U32(mvhd, timescale); U32(mvhd, duration);
        U32(mvhd, 0x00010000);              // rate 1.0
        U16(mvhd, 0x0100);                  // volume 1.0
        mvhd.Write(new byte[10]);           // reserved
        mvhd.Write(matrix);
        mvhd.Write(new byte[24]);           // pre-defined
        U32(mvhd, 2);                       // next track id

        var tkhd = new MemoryStream();
        U32(tkhd, 3);                       // version 0, flags enabled | in movie
        U32(tkhd, 0); U32(tkhd, 0);         // creation, modification
        U32(tkhd, 1); U32(tkhd, 0);         // track id, reserved
        U32(tkhd, duration);
        tkhd.Write(new byte[8]);            // reserved
        U16(tkhd, 0); U16(tkhd, 0);         // layer, alternate group
        U16(tkhd, 0); U16(tkhd, 0);         // volume, reserved
        tkhd.Write(matrix);
        U32(tkhd, (uint)width << 16);
        U32(tkhd, (uint)height << 16);

        var hdlr = new MemoryStream();
        U32(hdlr, 0); U32(hdlr, 0);         // version/flags, pre-defined
        hdlr.Write(Encoding.ASCII.GetBytes("vide"));
        hdlr.Write(new byte[12]);
        hdlr.Write(Encoding.ASCII.GetBytes("VideoHandler\0"));

        var ftyp = new MemoryStream();
        ftyp.Write(Encoding.ASCII.GetBytes("isom"));
        U32(ftyp, 0x200);
        ftyp.Write(Encoding.ASCII.GetBytes("isommp41"));

        byte[] mdia = Box("mdia", Box("hdlr", hdlr.ToArray()));
        byte[] trak = Box("trak", Concat(Box("tkhd", tkhd.ToArray()), mdia));
        byte[] moov = Box("moov", Concat(Box("mvhd", mvhd.ToArray()), trak));
        string dir = Path.GetDirectoryName(Path.GetFullPath(path));
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(path, Concat(Box("ftyp", ftyp.ToArray()), moov));
    }

    private static byte[] Box(string type, byte[] content)
    {
        var b = new byte[8 + content.Length];
        BinaryPrimitives.WriteUInt32BigEndian(b, (uint)b.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
        content.CopyTo(b, 8);
        return b;
    }

    private static byte[] Concat(byte[] a, byte[] b)
    {
        var r = new byte[a.Length + b.Length];
        a.CopyTo(r, 0);
        b.CopyTo(r, a.Length);
        return r;
    }

    private static void U32(Stream s, uint v)
    {
        Span<byte> b = stackalloc byte[4];
        BinaryPrimitives.WriteUInt32BigEndian(b, v);
        s.Write(b);
    }

    private static void U16(Stream s, ushort v)
    {
        Span<byte> b = stackalloc byte[2];
        BinaryPrimitives.WriteUInt16BigEndian(b, v);
        s.Write(b);
    }

    #endregion
}
