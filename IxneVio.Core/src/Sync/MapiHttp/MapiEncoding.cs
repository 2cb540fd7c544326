/*
 * Encodes and decodes binary MAPI-over-HTTP bodies. MapiWriter appends integers via BitConverter,
 * raw bytes and NUL-terminated ASCII strings to an in-memory stream and returns the accumulated
 * bytes. MapiReader walks a received array with a settable Position, checks the length before each
 * fixed-size read and throws MapiException when data runs short.
 */
using System;
using System.IO;
using System.Text;

namespace WelnoTix.MailClient.IxneVio.Sync.MapiHttp;

/// <summary>Fehler einer MAPI-Operation.</summary>
public sealed class MapiException : Exception
{
    /// <summary>
    /// Code defaults to 0; the reader's truncation error relies on that default.
    /// </summary>
    public MapiException(string message, uint code = 0) : base(message) { Code = code; }
    public uint Code { get; }
}

/// <summary>
/// Little-Endian-Schreiber für MAPI-over-HTTP-Bodies.
/// </summary>
public sealed class MapiWriter
{
    private readonly MemoryStream _ms = new();

    /// <summary>
    /// U8 and U16 keep only the low 8 or 16 bits of the int, e.g. U16(0x12345) writes 0x2345.
    /// </summary>
    public MapiWriter U8(int v) { _ms.WriteByte((byte)v); return this; }
    public MapiWriter U16(int v) { _ms.Write(BitConverter.GetBytes((ushort)v)); return this; }
    public MapiWriter U32(uint v) { _ms.Write(BitConverter.GetBytes(v)); return this; }
    public MapiWriter U64(ulong v) { _ms.Write(BitConverter.GetBytes(v)); return this; }
    public MapiWriter Bytes(byte[] b) { _ms.Write(b); return this; }

    /// <summary>ASCIIZ-String.</summary>
    public MapiWriter AsciiZ(string s)
    { _ms.Write(Encoding.ASCII.GetBytes(s)); _ms.WriteByte(0); return this; }

    public byte[] ToArray() => _ms.ToArray();
}

/// <summary>Lesender Cursor über einer MAPI-Antwort.</summary>
public sealed class MapiReader
{
    private readonly byte[] _b;

    /// <summary>
    /// Position is not validated here; setting it past the end makes Remaining negative, and the
    /// next fixed-size read then throws.
    /// </summary>
    public MapiReader(byte[] data, int position = 0) { _b = data; Position = position; }

    public int Position { get; set; }

    public int Remaining => _b.Length - Position;

    private void Need(int n)
    {
        if (Position + n > _b.Length)
            throw new MapiException("Antwort des Servers ist unvollständig.");
    }

    public byte U8() { Need(1); return _b[Position++]; }
    public ushort U16()
    { Need(2); var v = BitConverter.ToUInt16(_b, Position); Position += 2; return v; }
    public uint U32()
    { Need(4); var v = BitConverter.ToUInt32(_b, Position); Position += 4; return v; }
    public ulong U64()
    { Need(8); var v = BitConverter.ToUInt64(_b, Position); Position += 8; return v; }

    public byte[] Bytes(int n)
    {
        Need(n);
        var o = new byte[n];
        Array.Copy(_b, Position, o, 0, n);
        Position += n;
        return o;
    }

    /// <summary>ASCIIZ-String.</summary>
    public string AsciiZ()
    {
        int start = Position;
        while (Position < _b.Length && _b[Position] != 0) Position++;
        string s = Encoding.ASCII.GetString(_b, start, Position - start);
        Position++;   // Terminator
        return s;
    }

    /// <summary>Unicode-String (UTF-16LE, NUL-terminiert).</summary>
    public string UnicodeZ()
    {
        int start = Position;
        while (Position + 1 < _b.Length && (_b[Position] != 0 || _b[Position + 1] != 0)) Position += 2;
        string s = Encoding.Unicode.GetString(_b, start, Position - start);
        Position += 2;   // Terminator
        return s;
    }
}
