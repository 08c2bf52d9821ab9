// Stand-in for the image service's GPU renderer: it draws no picture, but answers a PNG of the
// requested size whose colours follow from the job's inputs (and so from an uploaded image).
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Elnebex.Lib.Interfaces;

namespace Elnebex.Stubs;

/// <summary>An uploaded image: its bytes and the size read from its header.</summary>
public class StubImage : IElnebexImage
{
    public StubImage(byte[] data)
    {
        Data = data;
        (Width, Height) = Renderer.ReadSize(data);
    }

    public byte[] Data { get; }
    public int Width { get; }
    public int Height { get; }
    public Stream Serialize() => new MemoryStream(Data);
}

public static class Renderer
{
    /// <summary>Width and height of a PNG or a JPEG; (0, 0) when it is neither.</summary>
    public static (int, int) ReadSize(byte[] d)
    {
        if (d.Length > 24 && d[0] == 0x89 && d[1] == (byte)'P')
        {
            return (ReadInt(d, 16), ReadInt(d, 20));
        }
        for (var i = 2; d.Length > 2 && d[0] == 0xFF && d[1] == 0xD8 && i + 9 < d.Length;)
        {
            if (d[i] != 0xFF) return (0, 0);
            var marker = d[i + 1];
            var length = (d[i + 2] << 8) | d[i + 3];
            if (marker is >= 0xC0 and <= 0xC3)
            {
                return ((d[i + 7] << 8) | d[i + 8], (d[i + 5] << 8) | d[i + 6]);
            }
            i += 2 + length;
        }
        return (0, 0);
    }

    private static int ReadInt(byte[] d, int at) => (d[at] << 24) | (d[at + 1] << 16) | (d[at + 2] << 8) | d[at + 3];

    /// <summary>A diagonal gradient between two colours taken from the hash of the seed data.</summary>
    public static byte[] Png(int width, int height, byte[] seedData)
    {
        var h = SHA256.HashData(seedData);
        using var raw = new MemoryStream();
        for (var y = 0; y < height; y++)
        {
            raw.WriteByte(0);
            for (var x = 0; x < width; x++)
            {
                var t = (x + y) / (double)Math.Max(1, width + height - 2);
                for (var c = 0; c < 3; c++)
                {
                    raw.WriteByte((byte)(h[c] * (1 - t) + h[c + 3] * t));
                }
            }
        }
        using var png = new MemoryStream();
        png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
        var header = new byte[13];
        WriteInt(header, 0, width);
        WriteInt(header, 4, height);
        header[8] = 8; // bits per channel
        header[9] = 2; // RGB
        Chunk(png, "IHDR", header);
        using (var compressed = new MemoryStream())
        {
            using (var z = new ZLibStream(compressed, CompressionLevel.Fastest, true))
            {
                raw.Position = 0;
                raw.CopyTo(z);
            }
            Chunk(png, "IDAT", compressed.ToArray());
        }
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    public static byte[] Png(int width, int height, string seedText) => Png(width, height, Encoding.UTF8.GetBytes(seedText));

    private static void WriteInt(byte[] d, int at, int v)
    {
        d[at] = (byte)(v >> 24);
        d[at + 1] = (byte)(v >> 16);
        d[at + 2] = (byte)(v >> 8);
        d[at + 3] = (byte)v;
    }

    private static void Chunk(Stream s, string type, byte[] data)
    {
        var len = new byte[4];
        WriteInt(len, 0, data.Length);
        s.Write(len);
        var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        s.Write(typed);
        var crc = new byte[4];
        WriteInt(crc, 0, (int)Crc32(typed));
        s.Write(crc);
    }

    private static uint Crc32(byte[] data)
    {
        var crc = 0xFFFFFFFFu;
        foreach (var b in data)
        {
            crc ^= b;
            for (var k = 0; k < 8; k++)
            {
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
        }
        return ~crc;
    }
}
